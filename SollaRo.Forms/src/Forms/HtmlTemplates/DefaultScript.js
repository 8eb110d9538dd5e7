$(function () {
    $('a').each(function () {
        if (!$(this).attr('href')) { $(this).hide(); }
    });
});
