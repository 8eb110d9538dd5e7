/*
 * Shows an item's HTML in a web view and turns taps on "linkback:" links into further detail
 * pages. The HTML constructor hooks Navigated, which sets isLoaded after the first navigation,
 * then LoadHtmlString attaches a Navigating handler and sets the source. That handler cancels
 * navigations, reads a record type and Guid from the link, fetches the record from App.Database,
 * renders it with ItemHtmlParser and pushes a new page. Other cancelled absolute links open in the
 * device browser.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SollaRo.Forms.Models;

namespace SollaRo.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemDetailsPage : ContentPage
    {
        /// <summary>
        /// Set by the first Navigated event; off Android it decides whether later navigations are
        /// cancelled, letting the initial HTML load through.
        /// </summary>
        bool isLoaded = false;

        /// <summary>
        /// Builds the view with no source and no navigation handlers.
        /// </summary>
        public ItemDetailsPage()
        {
            InitializeComponent();
        }

        public ItemDetailsPage(string htmlString)
        {
            InitializeComponent();

            // Subscribed before the source is set so the initial load's Navigated event is caught.
            this.DetailsWebView.Navigated += DetailsWebView_Navigated;

            LoadHtmlString(htmlString);

        }
        private void DetailsWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (!isLoaded)
            {
                isLoaded = true;
            }
        }
        public void LoadHtmlString(string htmlString)
        {
            HtmlWebViewSource htmlsrc = new HtmlWebViewSource();
            htmlsrc.Html = htmlString;

            // The lambda reads isLoaded at each navigation, so it sees the value set by
            // DetailsWebView_Navigated.
            DetailsWebView.Navigating += async (object o, WebNavigatingEventArgs e) =>
            {
                // Android Hotfix so no double page creation
                if (Device.RuntimePlatform == "Android")
                    e.Cancel = true;
                else
                    e.Cancel = isLoaded;

                var urlInternalPath = e.Url.Split('/');
                if (urlInternalPath != null && urlInternalPath.Count() > 0)
                {
                    // The scheme is matched case-insensitively. Any other cancelled link with an
                    // absolute address opens in the device browser.
                    if (urlInternalPath[0].ToUpper().Equals("LINKBACK:"))
                    {
                        // With fewer than four segments there is no id, and the link does nothing
                        // further.
                        if (urlInternalPath.Count() >= 4)
                        {
                            var linkType = urlInternalPath[2].ToLower();
                            Guid linkId = Guid.Empty;
                            string newHtmlString = string.Empty;
                            ContentListItem item;
                            SessionItem session;
                            SpeakerItem speaker;
                            ExhibitorItem exhibitor;

                            // An id that is not a Guid leaves the link with no action beyond the
                            // cancel decided above.
                            if (Guid.TryParse(urlInternalPath[3], out linkId))
                            {
                                ItemHtmlParser htmlParser = new ItemHtmlParser();
                                // The type was lowercased, so matching is case-insensitive; an
                                // unknown type leaves newHtmlString empty and no page is pushed.
                                switch (linkType)
                                {
                                    case "session":
                                        session = await App.Database.GetSessionItemAsync(linkId);
                                        newHtmlString = await htmlParser.GetSessionItemHtmlAsync(session);
                                        break;
                                    case "speaker":
                                        speaker = await App.Database.GetSpeakerItemAsync(linkId);
                                        newHtmlString = await htmlParser.GetSpeakerHtmlAsync(speaker);
                                        break;
                                    case "exhibitor":
                                        exhibitor = await App.Database.GetExhibitorItemAsync(linkId);
                                        newHtmlString = await htmlParser.GetExhibitorHtmlAsync(exhibitor);
                                        break;
                                    case "contentlistitem":
                                        item = await App.Database.GetContentListItemAsync(linkId);
                                        // A content item with a destination URL opens a
                                        // WebViewPage instead; newHtmlString stays empty, so no
                                        // second page is pushed.
                                        if (string.IsNullOrEmpty(item.DestinationURL))
                                            newHtmlString = await htmlParser.GetContentListItemHtmlAsync(item);
                                        else
                                            await Navigation.PushAsync(new WebViewPage(item.DestinationURL));
                                        break;
                                    case "attendee":
                                        AttendeeItem attendee = await App.Database.GetAttendeeItemAsync(linkId);
                                        newHtmlString = await htmlParser.GetAttendeeItemHtmlAsync(attendee);
                                        break;
                                    default:
                                        break;
                                }
                                if (!string.IsNullOrEmpty(newHtmlString))
                                {
                                    // Each followed link stacks a new ItemDetailsPage with its own
                                    // handlers on the navigation stack.
                                    await Navigation.PushAsync(new ItemDetailsPage(newHtmlString));
                                }
                            }
                        }
                    }
                    else if (e.Cancel && Uri.TryCreate(e.Url, UriKind.Absolute, out var uri))
                        Device.OpenUri(uri);
                }
            };
            // Setting the source last starts the first navigation only after the Navigating
            // handler is attached.
            DetailsWebView.Source = htmlsrc;
        }

        /// <summary>
        /// Replaces the source with an address; any handlers attached earlier by LoadHtmlString
        /// still run.
        /// </summary>
        public void LoadUrl(string urlString)
        {
            UrlWebViewSource urlsrc = new UrlWebViewSource();
            urlsrc.Url = urlString;
            DetailsWebView.Source = urlsrc;
        }
    }
}
