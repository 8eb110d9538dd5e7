/*
 * Shows a section's speakers in a list grouped by the upper-cased first letter of their display
 * name, and opens an HTML details page when one is picked. On load, it passes a per-section stamp
 * to the API, saves or deletes each returned speaker, stores the newest stamp, then rebuilds the
 * groups from the database. On selection, a speaker still flagged for update has its full record
 * fetched and copied onto the list item. That speaker, its session links and its attachments are
 * all saved before the HTML is built, so the page reads up-to-date data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace SollaRo.Forms.Views
{
    using Models;
    using SollaRo.Forms.Data;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SpeakersPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and shared by the load sync and the selection handler.
        /// </summary>
        SelrorioApiHelper apiHelper;

        public SpeakersPage(Guid sectionID)
        {

            InitializeComponent();
            this.apiHelper = new SelrorioApiHelper(null, null);
            // LoadData is async void, so the constructor carries on at its first await and the
            // list fills in later.
            LoadData(sectionID);
            this.SpeakersListView.ItemSelected += SpeakersListView_ItemSelected;
        }

        /// <summary>
        /// Clearing SelectedItem at the end lets the same row be tapped again, and it raises this
        /// handler once more with a null item.
        /// </summary>
        async void SpeakersListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Reached when the selection is cleared at the end of this handler.
            if (e.SelectedItem == null)
            {
                return;
            }
            var selectedItem = e.SelectedItem as SpeakerItem;

            AnalyticsTracker.TrackSelectedItem(selectedItem);

            // LoadData sets this flag on every active speaker it syncs. It is cleared only after a
            // fetch succeeds, so a failed or null fetch leaves the flag set and the page is built
            // from the stored fields, with the fetch retried next time.
            if (selectedItem.ShouldUpdateDescription)
            {

                var updatedItem = await this.apiHelper.GetSpeakerDescriptionAsync(selectedItem.Id);
                if (updatedItem != null)
                {
                    selectedItem.ShouldUpdateDescription = false;

                    // Fields are copied onto the existing item, not swapped for a new one, so the
                    // object bound to the list row is the one updated and saved.
                    selectedItem.Description = updatedItem.Description;
                    selectedItem.Company = updatedItem.Company;
                    selectedItem.DisplayName = updatedItem.DisplayName;
                    selectedItem.FacebookURL = updatedItem.FacebookURL;
                    selectedItem.FirstName = updatedItem.FirstName;
                    selectedItem.ImageURL = updatedItem.ImageURL;
                    selectedItem.LastName = updatedItem.LastName;
                    selectedItem.LastUpdate = updatedItem.LastUpdate;
                    selectedItem.LinkedInURL = updatedItem.LinkedInURL;
                    selectedItem.SectionID = updatedItem.SectionID;
                    selectedItem.SortOrder = updatedItem.SortOrder;
                    selectedItem.Title = updatedItem.Title;
                    selectedItem.TwitterURL = updatedItem.TwitterURL;

                    await App.Database.SaveSpeakerItem(selectedItem);
                    // Sessions and attachments are saved before the details page builds its HTML.
                    await this.UpdateSessionsForSpeaker(selectedItem,updatedItem.Sessions);
                    await this.UpdateAttachmentLinks(selectedItem,updatedItem.Attachments);

                }
            }

            // Navigation happens whether or not the fetch above ran or succeeded.
            var parser = new ItemHtmlParser();
            var html = await  parser.GetSpeakerHtmlAsync(selectedItem);
            var detailsPage = new ItemDetailsPage(html);
            await Navigation.PushAsync(detailsPage);

            ((ListView)sender).SelectedItem = null;

        }

        /// <summary>
        /// Each attachment that is active and already linked to this speaker is reloaded by Id,
        /// overwritten and saved. An active attachment not yet linked is saved as received, with
        /// its LinkID pointed at the speaker. An inactive one is deleted. Stored attachments
        /// missing from the list are left as they are.
        /// </summary>
        private async Task UpdateAttachmentLinks(SpeakerItem speaker, List<ItemAttachment> attachments)
        {
            // As with sessions, a null attachment list changes nothing.
            if (attachments == null)
                return;
            var currItems = await App.Database.GetAttachmentsForLinkIdAsync(speaker.Id);
            foreach (var attachment in attachments)
            {
                if (attachment.isActive != 0)
                {
                    if (currItems.Any(n => n.Id == attachment.Id))
                    {
                        var link = await App.Database.GetAttachmentByIdAsync(attachment.Id);
                        link.EventID = attachment.EventID;
                        link.isActive = attachment.isActive;
                        link.ItemURL = attachment.ItemURL;
                        link.LastUpdate = attachment.LastUpdate;
                        link.LinkID = speaker.Id;
                        link.SortOrder = attachment.SortOrder;
                        link.Title = attachment.Title;
                        await App.Database.SaveItemAttachment(link);
                    }
                    else
                    {
                        attachment.LinkID = speaker.Id;
                        await App.Database.SaveItemAttachment(attachment);
                    }
                }
                else
                {
                    await App.Database.DeleteItemAttachmentAsync(attachment);
                }
            }
        }

        /// <summary>
        /// Links are ordered by position in the incoming list, so sessions [A, B, C] get link
        /// SortOrder 0, 1 and 2. An existing link is reactivated and reordered, and a missing link
        /// is created with a new Guid. Links for sessions no longer listed are not touched.
        /// </summary>
        private async Task UpdateSessionsForSpeaker(SpeakerItem speaker, List<SessionItem> sessions)
        {
            if (sessions != null)
            {
                var currentLinks = await App.Database.GetSessionLinksForSpeakerIdAsync(speaker.Id);
                var sortOrder = 0;
                foreach (var item in sessions)
                {
                    if (currentLinks.Any(n => n.SpeakerID == speaker.Id && n.SessionID == item.Id))
                    {
                        var link = currentLinks.FirstOrDefault(n => n.SessionID == item.Id && n.SpeakerID == speaker.Id);
                        link.isActive = 1;
                        link.SortOrder = sortOrder;
                        await App.Database.SaveSessionSpeakerLink(link);

                        var currItem = await App.Database.GetSessionItemAsync(item.Id);
                        // LastUpdate values are compared as strings, so this orders by time only
                        // when all stamps share one sortable fixed-width format. A stored session
                        // is overwritten only when the incoming stamp is strictly greater.
                        if (item.LastUpdate.CompareTo(currItem.LastUpdate) > 0)
                        {
                            currItem.ShouldUpdateDescription = false;
                            currItem.Title = item.Title;
                            currItem.isActive = item.isActive;
                            currItem.SortOrder = item.SortOrder;
                            currItem.LastUpdate = item.LastUpdate;
                            currItem.Description = item.Description;
                            currItem.EndDateTime = item.EndDateTime;
                            currItem.RoomLocation = item.RoomLocation;
                            currItem.SectionID = item.SectionID;
                            currItem.StartDateTime = item.StartDateTime;
                            await App.Database.SaveSessionItem(currItem);
                        }
                    }
                    else
                    {

                        // No link exists yet, but another speaker may already have stored the
                        // session. A new session is inserted with the flag cleared, because the
                        // payload already carries its description. An existing one is updated only
                        // if the incoming copy is newer.
                        if (!(await App.Database.SessionExistsAsync(item.Id)))
                        {
                            item.ShouldUpdateDescription = false;
                            await App.Database.SaveSessionItem(item);
                        }
                        else
                        {
                            var currItem = await App.Database.GetSessionItemAsync(item.Id);
                            if (item.LastUpdate.CompareTo(currItem.LastUpdate) > 0)
                            {
                                currItem.ShouldUpdateDescription = false;
                                currItem.Title = item.Title;
                                currItem.isActive = item.isActive;
                                currItem.SortOrder = item.SortOrder;
                                currItem.LastUpdate = item.LastUpdate;
                                currItem.Description = item.Description;
                                currItem.EndDateTime = item.EndDateTime;
                                currItem.RoomLocation = item.RoomLocation;
                                currItem.SectionID = item.SectionID;
                                currItem.StartDateTime = item.StartDateTime;
                                await App.Database.SaveSessionItem(currItem);
                            }
                        }

                        var speakerLink = new SessionSpeakerLink
                        {
                            Id = Guid.NewGuid(),
                            EventID = item.EventID,
                            isActive = 1,
                            SessionID = item.Id,
                            SpeakerID = speaker.Id,
                            SortOrder = sortOrder,
                        };
                        await App.Database.SaveSessionSpeakerLink(speakerLink);
                    }
                    // Advances for every session in either branch, so SortOrder always matches the
                    // list position.
                    sortOrder++;
                }

            }
        }

        /// <summary>
        /// Sets the title, syncs changed speakers, reloads and groups them, binds the list, then
        /// loads banner ads.
        /// </summary>
        private async void  LoadData(Guid sectionID)
        {
            this.Title = await App.Database.GetSectionNameForIdAsync(sectionID);

            var items = await App.Database.GetSpeakersForSectionAsync(sectionID);

            // Stamp key per section; "0" is sent when this section has never been synced.
            var kLastUpdate = sectionID.ToString() + "_LastUpdate";
            var lastUpdate = App.StorageManager.StringForKey(kLastUpdate) ?? "0";
            var updatedItems = await this.apiHelper.GetSpeakersForSectionAsync(sectionID, lastUpdate);
            foreach (var item in updatedItems)
            {
                // Keeps the greatest stamp seen, inactive items included, so the next load passes
                // the newest one.
                if (item.LastUpdate.CompareTo(lastUpdate) > 0)
                {
                    lastUpdate = item.LastUpdate;
                }
                if (item.isActive != 0)
                {
                    item.ShouldUpdateDescription = true;
                    await App.Database.SaveSpeakerItem(item);
                }
                else
                {
                    await App.Database.DeleteSpeakerItem(item);
                }
            }

            // Written only after every returned item has been saved or deleted.
            App.StorageManager.Save(kLastUpdate, lastUpdate);


            // Queried again so the list reflects the saves and deletions just made.
            items = await App.Database.GetSpeakersForSectionAsync(sectionID);
            // Grouping depends on this sort putting speakers with the same first letter next to
            // each other. For example, "Alex", "Amy", "Ben" give groups A [Alex, Amy] and B [Ben].
            var speakers = items.OrderBy(n => n.DisplayName).ToList();

            // Starts with an empty Name, so the first speaker always opens a new group. The
            // initial group is never added, because it holds no items when replaced.
            var currentGroup = new ListViewGroupItem<SpeakerItem>();
            var groups = new ObservableCollection<ListViewGroupItem<SpeakerItem>>();
            // Guid.Parse throws if nothing is stored under this key or the stored value isn't a
            // GUID.
            var currentEventId = Guid.Parse(App.StorageManager.StringForKey(AppConstants.kCurrentEventId));
            var currentEvent = await App.Database.GetEventAsync(currentEventId);

            foreach (var item in speakers)
            {
                // Needs a non-empty DisplayName; indexing an empty string throws.
                var letter = item.DisplayName[0].ToString().ToUpper();
                if (string.IsNullOrEmpty(currentGroup.Name) || letter.CompareTo(currentGroup.Name) != 0)
                {
                    if(currentGroup.Count > 0)
                    {
                        groups.Add(currentGroup);
                    }
                    currentGroup = new ListViewGroupItem<SpeakerItem>
                    {
                        Name = letter,
                        TextColor = "#" + currentEvent.HeaderForegroundColor,
                        BackgroundColor = "#" + currentEvent.HeaderBackgroundColor
                    };
                }
                currentGroup.Add(item);

            }

            // The loop only adds a group when the next letter begins, so the last group is added
            // here.
            if (currentGroup.Count > 0)
            {
                groups.Add(currentGroup);
            }


            this.SpeakersListView.ItemsSource = groups;

            // Ads are loaded after the list is already bound.
            var ads = await App.Database.GetBannerAdsForSectionAsync(sectionID);
            this.ViewBannerAd.SetAds(ads);
        }
    }
}
