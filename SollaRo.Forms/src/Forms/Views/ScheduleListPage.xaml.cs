/*
 * Shows the sessions of one section, either all of them or those of one day, in a list grouped
 * under start-time headers. On construction it syncs with the web API first: it asks for sessions
 * changed since a per-section marker kept in App.StorageManager, then saves or deletes each one in
 * App.Database. After that it re-reads, sorts and groups the sessions from the database. Tapping a
 * session that is flagged ShouldUpdateDescription fetches its description, speakers and
 * attachments and stores them. Only then is the session's HTML built and the detail page pushed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SollaRo.Forms.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SollaRo.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleListPage : ContentPage
    {

        /// <summary>
        /// Created in the constructor and shared by the load and the tap handler, so both talk to
        /// the API through the same helper.
        /// </summary>
        SelrorioApiHelper apiHelper;

        /// <summary>
        /// A null day means the full schedule. Any other value is used both as the page title and
        /// as the day filter for the database query.
        /// </summary>
        public ScheduleListPage(Guid sectionId, string day)
        {
            InitializeComponent();
            apiHelper = new SelrorioApiHelper();
            // LoadData is async void, so the constructor continues once the first await is
            // reached, and any exception from LoadData cannot be caught here.
            LoadData(sectionId, day);

            ScheduleListView.ItemSelected += ScheduleListView_ItemSelected;
        }

        async void LoadData(Guid sectionId, string day)
        {
            Title = day == null ? "Full Schedule" : day;

            var items = day == null ? await App.Database.GetSessionsForSectionAsync(sectionId) : await App.Database.GetSessionsForDayInSectionAsync(sectionId, day);

            // The key is built from the section id, so each section keeps its own sync marker. The
            // fallback "0" is sent to the API when this section has never synced.
            string kLastUpdate = sectionId.ToString() + "_LastUpdate";
            string lastUpdate = App.StorageManager.StringForKey(kLastUpdate) ?? "0";

            //load data from web service too, and save in local db
            var updatedItems = await apiHelper.GetSessionsForSectionAsync(sectionId, lastUpdate);
            foreach (var item in updatedItems)
            {
                // The marker moves forward to the largest LastUpdate in string order among the
                // returned items, so the next request starts after the newest change seen.
                if (item.LastUpdate.CompareTo(lastUpdate) > 0)
                {
                    lastUpdate = item.LastUpdate;
                }

                // A nonzero isActive keeps the session. The flag makes the first tap on it refetch
                // its description, speakers and attachments. Sessions the API marks inactive (0)
                // are removed from the local database.
                if (item.isActive != 0)
                {
                    item.ShouldUpdateDescription = true;
                    await App.Database.SaveSessionItem(item);
                }
                else
                {
                    await App.Database.DeleteSessionItem(item);
                }
            }
            // The marker is saved only after the whole loop has finished. If a save throws partway
            // through, the old marker stays and the same changes are requested again next time.
            App.StorageManager.Save(kLastUpdate, lastUpdate);

            // Re-read so the list shows the cached rows merged with what was just synced.
            items = day == null ? await App.Database.GetSessionsForSectionAsync(sectionId) : await App.Database.GetSessionsForDayInSectionAsync(sectionId, day);
            items.Sort
                (
                    (a, b) =>
                    {
                        var format = "yyyy-MM-ddTHH:mm:ss";
                        DateTime at, bt;
                        // Both start times must parse in the exact invariant format, for example
                        // "2020-01-01T09:00:00", before they are compared chronologically.
                        if (DateTime.TryParseExact(a.StartDateTime, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out at) && DateTime.TryParseExact(b.StartDateTime, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out bt))
                        {
                            return at.CompareTo(bt);
                        }
                        else
                        {
                            // If either start time fails to parse, a is reported as coming after
                            // b.
                            return (1);
                        }
                    }
                );

            // The placeholder group has no Name, so the first parsed item always starts a real
            // group. The placeholder is never added because its Count is 0.
            var currentGroup = new ListViewGroupItem<SessionListItem>();
            var groups = new ObservableCollection<ListViewGroupItem<SessionListItem>>();

            // This needs a current event id in storage, because Guid.Parse throws on a null or
            // malformed string. The event supplies the header colours.
            Guid eventId = Guid.Parse(App.StorageManager.StringForKey(AppConstants.kCurrentEventId));
            var currentEvent = await App.Database.GetEventAsync(eventId);

            foreach (var item in items)
            {
                var format = "yyyy-MM-ddTHH:mm:ss";
                // Headers include the minute, so sessions starting at 9:00 and 9:30 on the same
                // day get separate groups, while two sessions starting at 9:00 share one.
                var headerFormat = "dddd, MMMM d, h:mm tt";
                DateTime startDate, endDate;
                // A session whose start or end time does not parse is left out of the list
                // entirely.
                if (DateTime.TryParseExact(item.StartDateTime, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out startDate) && DateTime.TryParseExact(item.EndDateTime, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out endDate))
                {
                    var headerDateString = startDate.ToString(headerFormat);

                    // Grouping compares each header only with the previous one, so it relies on
                    // the sort above to put equal start times next to each other.
                    if (string.IsNullOrEmpty(currentGroup.Name) || headerDateString.CompareTo(currentGroup.Name) != 0)
                    {
                        if (currentGroup.Count > 0)
                        {
                            groups.Add(currentGroup);
                        }

                        // The event stores its colours without a leading '#', so the prefix is
                        // added here to make them colour strings.
                        currentGroup = new ListViewGroupItem<SessionListItem>
                        {
                            Name = headerDateString,
                            TextColor = $"#{currentEvent.HeaderForegroundColor}",
                            BackgroundColor = $"#{currentEvent.HeaderBackgroundColor}"
                        };
                    }

                    // Times reads like "9:00 AM - 10:15 AM". Model keeps the session so the tap
                    // handler can reach it.
                    currentGroup.Add(new SessionListItem
                    {
                        Name = item.Title,
                        Location = item.RoomLocation,
                        Times = startDate.ToString("h:mm tt") + " - " + endDate.ToString("h:mm tt"),
                        Model = item
                    });
                }
            }

            //add remaining items
            if (currentGroup.Count > 0)
            {
                // The loop adds a group only when the next header begins, so the last group has to
                // be flushed here.
                groups.Add(currentGroup);
            }

            ScheduleListView.ItemsSource = groups;

            // The banner ads load after the list has been assigned, so the schedule appears
            // without waiting for them.
            var bannerAds = await App.Database.GetBannerAdsForSectionAsync(sectionId);
            ViewBannerAd.SetAds(bannerAds);
        }




        /// <summary>
        /// Handles a tap by refreshing the session's details when needed, then opening its detail
        /// page.
        /// </summary>
        async void ScheduleListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end raises this event again with null, and this return
            // ignores that second call.
            if (e.SelectedItem == null)
                return;

            var item = (e.SelectedItem as SessionListItem).Model;
            AnalyticsTracker.TrackSelectedItem(item);

            // The details are fetched only while the flag set by the sync is still on. If the API
            // returns null, the flag stays set and the next tap tries again.
            if (item.ShouldUpdateDescription)
            {
                var updatedItem = await apiHelper.GetSessionDescription(item.Id);

                if (updatedItem != null)
                {
                    // On success the flag is cleared, so later taps reuse the stored description
                    // until a sync flags the session again.
                    item.ShouldUpdateDescription = false;
                    item.Description = updatedItem.Description;
                    await App.Database.SaveSessionItem(item);

                    // Speakers and attachments are saved before the detail page is built.
                    await UpdateSpeakersForSession(item, updatedItem.Speakers);
                    await UpdateAttachmentLinks(item, updatedItem.Attachments);
                }
            }

            var itemHtmlParser = new ItemHtmlParser();

            // The HTML is built after the description, speakers and attachments have been saved,
            // so it reflects what was just fetched.
            var itemHtml = await itemHtmlParser.GetSessionItemHtmlAsync(item);

            // Deselecting after the navigation lets the same row be tapped again when the user
            // returns.
            await Navigation.PushAsync(new ItemDetailsPage(itemHtml));
            ((ListView)sender).SelectedItem = null;
        }




        /// <summary>
        /// Matches incoming speakers with this session's stored speaker links by speaker id. A
        /// speaker's position in the list becomes the link's SortOrder. A null list leaves
        /// everything unchanged.
        /// </summary>
        async Task UpdateSpeakersForSession(SessionItem item, List<SpeakerItem> speakers)
        {
            if (speakers != null)
            {
                //pull current speaker links
                var currentLinks = await App.Database.GetSpeakerLinksForSessionIdAsync(item.Id);

                //compare to what's coming in
                var index = 0;
                foreach (var speaker in speakers)
                {
                    // A link counts as existing only when both its session id and speaker id
                    // match.
                    var exists = currentLinks.Any(n => n.SessionID == item.Id && n.SpeakerID == speaker.Id);

                    if (exists)
                    {
                        //update the link and the speaker
                        var el = currentLinks.FirstOrDefault(n => n.SessionID == item.Id && n.SpeakerID == speaker.Id);

                        // An existing link is set active again and given the speaker's current
                        // position.
                        el.isActive = 1;
                        el.SortOrder = index;
                        await App.Database.SaveSessionSpeakerLink(el);

                        var whatWeGot = await App.Database.GetSpeakerItemAsync(speaker.Id);
                        // The stored speaker is overwritten only when the incoming LastUpdate is
                        // larger in string order, so older or equal data does not replace newer
                        // local data.
                        if (speaker.LastUpdate.CompareTo(whatWeGot.LastUpdate) > 0)
                        {
                            //update the item
                            whatWeGot.ShouldUpdateDescription = true;
                            whatWeGot.DisplayName = speaker.DisplayName;
                            whatWeGot.Title = speaker.Title;
                            whatWeGot.Company = speaker.Company;
                            whatWeGot.isActive = speaker.isActive;
                            whatWeGot.SortOrder = speaker.SortOrder;
                            whatWeGot.LastUpdate = speaker.LastUpdate;
                            whatWeGot.ImageURL = speaker.ImageURL;
                            await App.Database.SaveSpeakerItem(whatWeGot);
                        }
                    }
                    else
                    {
                        //add the link and the speaker
                        speaker.ShouldUpdateDescription = true;
                        // With no link yet, the speaker itself may already be stored from another
                        // session. It is then updated under the same LastUpdate rule instead of
                        // being inserted again.
                        if (!await App.Database.SpeakerExistsAsync(speaker.Id))
                        {
                            await App.Database.SaveSpeakerItem(speaker);


                        }
                        else
                        {
                            var whatWeGot = await App.Database.GetSpeakerItemAsync(speaker.Id);
                            if (speaker.LastUpdate.CompareTo(whatWeGot.LastUpdate) > 0)
                            {
                                //update the item
                                whatWeGot.ShouldUpdateDescription = true;
                                whatWeGot.DisplayName = speaker.DisplayName;
                                whatWeGot.Title = speaker.Title;
                                whatWeGot.Company = speaker.Company;
                                whatWeGot.isActive = speaker.isActive;
                                whatWeGot.SortOrder = speaker.SortOrder;
                                whatWeGot.LastUpdate = speaker.LastUpdate;
                                whatWeGot.ImageURL = speaker.ImageURL;
                                await App.Database.SaveSpeakerItem(whatWeGot);
                            }
                        }

                        // Each new link gets a fresh id and takes the session's EventID.
                        var link = new SessionSpeakerLink
                        {
                            Id = Guid.NewGuid(),
                            EventID = item.EventID,
                            isActive = 1,
                            SessionID = item.Id,
                            SpeakerID = speaker.Id,
                            SortOrder = index
                        };
                        await App.Database.SaveSessionSpeakerLink(link);
                    }

                    // The position counts every incoming speaker, so the links end up in the order
                    // the API sent them.
                    index++;
                }
            }
        }

        /// <summary>
        /// Syncs a session's attachments with the API list: active ones are inserted or updated,
        /// and inactive ones are deleted. A null list does nothing.
        /// </summary>
        async Task UpdateAttachmentLinks(SessionItem session, List<ItemAttachment> attachments)
        {
            if (attachments != null)
            {
                var currentLinks = await App.Database.GetAttachmentsForLinkIdAsync(session.Id);

                //add new ones and update existing
                foreach (var attachment in attachments)
                {
                    // Attachments the API marks inactive are deleted, whether or not they are
                    // stored locally.
                    if (attachment.isActive != 0)
                    {
                        // An attachment is new if no attachment stored for this session has the
                        // same id.
                        var isNew = !currentLinks.Any(n => n.Id == attachment.Id);

                        if (isNew)
                        {
                            // LinkID ties the attachment to this session, which is what
                            // GetAttachmentsForLinkIdAsync looks up.
                            attachment.LinkID = session.Id;
                            await App.Database.SaveItemAttachment(attachment);
                        }
                        else
                        {
                            // The stored row is updated field by field and saved again.
                            var toUpdate = currentLinks.Where(n => n.Id == attachment.Id).FirstOrDefault();

                            toUpdate.ItemURL = attachment.ItemURL;
                            toUpdate.LastUpdate = attachment.LastUpdate;
                            toUpdate.SortOrder = attachment.SortOrder;
                            toUpdate.Title = attachment.Title;
                            toUpdate.LinkID = session.Id;
                            await App.Database.SaveItemAttachment(toUpdate);
                        }
                    }
                    else
                    {
                        await App.Database.DeleteItemAttachmentAsync(attachment);
                    }
                }

            }
        }
    }
}
