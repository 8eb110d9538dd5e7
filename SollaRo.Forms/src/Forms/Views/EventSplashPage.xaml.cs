/*
 * Runs the splash screen shown when an event is opened, and downloads that event's content into
 * the local database while the splashes play. OnAppearing starts ShowSplash and FetchEventContent
 * without awaiting either, so both run side by side on their own continuations. Each sets its own
 * completion flag and then calls NavigateToDetails, which does nothing until both flags are true.
 * Navigation therefore happens only after the slower of the two finishes. The current event id is
 * read once from storage in the constructor, and the fetch uses it to build every per-event
 * LastUpdate key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SollaRo.Forms.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SollaRo.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EventSplashPage : ContentPage
    {
        /// <summary>
        /// Parsed once from storage and reused for the database queries, the image cache path and
        /// the LastUpdate keys.
        /// </summary>
        Guid CurrentEventId;
        /// <summary>
        /// Set only at the end of ShowSplash and read by NavigateToDetails as one half of its gate.
        /// </summary>
        bool AllSplashesDisplayed;
        /// <summary>
        /// Set only at the end of FetchEventContent and read by NavigateToDetails as the other half
        /// of its gate.
        /// </summary>
        bool AllContentFetched;

        public string SplashImageUrl { get; set; }

		public EventSplashPage()
		{
			InitializeComponent ();
            NavigationPage.SetHasBackButton (this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            // Guid.Parse throws if the stored value is null or not a GUID, so a current event id
            // must be saved before this page is built.
            CurrentEventId = Guid.Parse (App.StorageManager.StringForKey (AppConstants.kCurrentEventId));
		}

        protected override void OnAppearing ()
        {
            base.OnAppearing ();
            // These three calls return at their first await, so ShowSplash and FetchEventContent
            // run side by side.
            ShowSplash ();
            FetchEventContent ();
            // Normally does nothing here because neither flag is set yet.
            NavigateToDetails ();
        }

        /// <summary>
        /// Plays each splash for the event in turn, then marks the splashes done and tries to
        /// navigate. When the event has no splashes, the flag is set at once and only the fetch is
        /// waited on.
        /// </summary>
        async void ShowSplash ()
        {
            var splashScreens = await App.Database.GetSplashScreensForEventAsync (CurrentEventId);
            var orientation = DependencyService.Get<IDeviceOrientation> ();
            if (splashScreens.Count > 0)
            {
                foreach (var splash in splashScreens)
                {
                    var imageUrl = "";
                    // Orientation is read again for every splash, so a device rotated between
                    // splashes gets the matching image for the next one.
                    switch (orientation.GetOrientation())
                    {
                        case DeviceOrientations.Landscape:
                            imageUrl = splash.LandscapeImageURL;
                            break;
                        case DeviceOrientations.Portrait:
                            imageUrl = splash.PortraitImageURL;
                            break;
                    }

                    // The image is cached under folders named event id, then Images, then
                    // SplashScreens, which keeps each event's splashes apart.
                    App.FileHelper.LoadImageFromUrl (imageUrl, SplashImage, new List<string>{ CurrentEventId.ToString (), "Images", "SplashScreens" }, null, false, true);
                    AnalyticsTracker.TrackSplashScreen (splash);
                    // DurationSeconds is turned into milliseconds, so a 4 second splash waits 4000
                    // ms before the next one loads.
                    await Task.Delay (splash.DurationSeconds * 1000);
                }
            }

            AllSplashesDisplayed = true;
            // If the fetch already finished, this call is the one that navigates.
            NavigateToDetails ();
        }

        /// <summary>
        /// Only the second of the two finishing tasks gets past the flag check. It then either
        /// applies the event's header colours and makes the menu the root, or returns to the
        /// previous page when the event is missing from the database.
        /// </summary>
        async void NavigateToDetails ()
        {
            if (AllContentFetched && AllSplashesDisplayed)
            {
                // The id is read back from storage rather than from CurrentEventId, so it follows
                // whatever is stored when navigation happens.
                var evt = await App.Database.GetEventAsync (Guid.Parse (App.StorageManager.StringForKey (AppConstants.kCurrentEventId)));
                if (evt != null)
                {
                    //Set Navigation Bar Colors
                    (Application.Current.MainPage as NavigationPage).BarBackgroundColor = Color.FromHex ("#" + evt.HeaderBackgroundColor);
                    // The stored header colours are hex values without a leading '#', so one is
                    // added before they are used.
                    App.FileHelper.SetNavigationBarColors ("#" + evt.HeaderBackgroundColor, "#" + evt.HeaderForegroundColor);
                }
                else
                {
                    // Nothing of the event is stored, as when its first download failed offline
                    // or on a server error, so the selection page comes back instead of the menu.
                    App.StorageManager.Save (AppConstants.kCurrentEventId, null);
                    await DisplayAlert ("Unavailable", "This Event is currently unavailable. Please select another Event to continue.", "Ok");
                    await Navigation.PopAsync ();
                    return;
                }

                // The menu is inserted under the current root, and PopToRootAsync then removes
                // every page above it, including this one. That leaves the menu as the only page
                // on the stack.
                var firstPage = Navigation.NavigationStack [0];
                Navigation.InsertPageBefore (new MenuMasterDetailPageCSxaml () { Title = "Menu" }, firstPage);
                await Navigation.PopToRootAsync ();
            }
        }

        /// <summary>
        /// Requests the changes for the current event since its stored LastUpdate and then applies
        /// each returned collection. Every collection has its own LastUpdate key, suffixed with the
        /// event id. Within each collection, the item with the largest LastUpdate becomes the new
        /// stored value, inactive items are deleted and active ones are saved. A null collection
        /// leaves its key untouched.
        /// </summary>
        async void FetchEventContent ()
        {
            var api = new SelrorioApiHelper (null, null);
            // With no stored value this passes null as the last update, unlike the collection keys
            // below, which fall back to "0".
            var lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_EventContent + CurrentEventId);
            var content = await api.GetEventContent (CurrentEventId, lastUpdate);
            if (content.Event != null)
            {
                await App.Database.SaveEventAsync (content.Event);
                // The event's own LastUpdate goes under the key read above, so the next request asks
                // only for what changed since.
                App.StorageManager.Save (AppConstants.LastUpdate_EventContent + CurrentEventId, content.Event.LastUpdate);
            }

            if (content.BannerAds != null)
            {
                // "0" is the starting value when nothing was stored yet, so any item with a later
                // LastUpdate replaces it.
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_BannerAdsForEvent + CurrentEventId) ?? "0";
                foreach (var banner in content.BannerAds)
                {
                    // The comparison is on strings, so the largest value in text order is kept.
                    // For example, after a stored "0", items "3" then "7" leave "7" to be saved.
                    if (banner.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = banner.LastUpdate;

                    // Banner ads carry a bool active flag, while the other collections use a
                    // number where 0 means inactive.
                    if (!banner.isActive)
                        await App.Database.DeleteBannerAdAsync (banner);
                    else
                        await App.Database.SaveBannerAdAsync (banner);
                }

                // The key is saved only after the whole loop, so it never records a value whose
                // item was not yet stored.
                App.StorageManager.Save (AppConstants.LastUpdate_BannerAdsForEvent + CurrentEventId, lastUpdate);
            }

            if (content.Attendees != null)
            {
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_AttendeesForSection + CurrentEventId) ?? "0";
                foreach (var item in content.Attendees)
                {
                    if (item.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = item.LastUpdate;
                    
                    // Any non-zero value counts as active and the item is saved.
                    if (item.isActive == 0)
                        await App.Database.DeleteAttendeeItem (item);
                    else
                        await App.Database.SaveAttendeeItem (item);
                }

                App.StorageManager.Save (AppConstants.LastUpdate_AttendeesForSection + CurrentEventId, lastUpdate);
            }

            if (content.ContentListItems != null)
            {
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_ContentListItemsForSection + CurrentEventId) ?? "0";
                foreach (var item in content.ContentListItems)
                {
                    if (item.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = item.LastUpdate;
                    
                    if (item.isActive == 0)
                        await App.Database.DeleteContentListItem (item);
                    else
                        await App.Database.SaveContentListItem (item);
                }

                App.StorageManager.Save (AppConstants.LastUpdate_ContentListItemsForSection + CurrentEventId, lastUpdate);
            }

            if (content.Exhibitors != null)
            {
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_ExhibitorsForSection + CurrentEventId) ?? "0";
                foreach (var item in content.Exhibitors)
                {
                    if (item.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = item.LastUpdate;
                    
                    if (item.isActive == 0)
                        await App.Database.DeleteExhibitorItem (item);
                    else
                        await App.Database.SaveExhibitorItem (item);
                }

                App.StorageManager.Save (AppConstants.LastUpdate_ExhibitorsForSection + CurrentEventId, lastUpdate);
            }

            if (content.ItemAttachments != null)
            {
                // Attachments are tracked per event, like banner ads, while several other keys are
                // named per section but are still suffixed with the event id.
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_AttachmentsForEvent + CurrentEventId) ?? "0";
                foreach (var item in content.ItemAttachments)
                {
                    if (item.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = item.LastUpdate;
                    
                    if (item.isActive == 0)
                        await App.Database.DeleteItemAttachmentAsync (item);
                    else
                        await App.Database.SaveItemAttachment (item);

                    if (item.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = item.LastUpdate;
                }

                App.StorageManager.Save (AppConstants.LastUpdate_AttachmentsForEvent + CurrentEventId, lastUpdate);
            }

            if (content.Sections != null)
            {
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_SectionsForEvent + CurrentEventId) ?? "0";
                foreach (var section in content.Sections)
                {
                    if (section.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = section.LastUpdate;
                    
                    if (section.isActive == 0)
                        await App.Database.DeleteSectionItem (section);
                    else
                        await App.Database.SaveSectionItem (section);
                }

                App.StorageManager.Save (AppConstants.LastUpdate_SectionsForEvent + CurrentEventId, lastUpdate);
            }

            if (content.Sessions != null)
            {
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_SessionsForSection + CurrentEventId) ?? "0";
                // This keeps the value stored before the loop, while lastUpdate moves forward as
                // the sessions are read.
                var sessionsLastUpdate = lastUpdate;
                foreach (var session in content.Sessions)
                {
                    // Every session newer than the stored LastUpdate gets ShouldUpdateDescription
                    // set, whatever order the sessions arrive in.
                    if (session.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = session.LastUpdate;
                    if (session.LastUpdate.CompareTo (sessionsLastUpdate) > 0)
                        session.ShouldUpdateDescription = true;
                    
                    if (session.isActive == 0)
                        await App.Database.DeleteSessionItem (session);
                    else
                        await App.Database.SaveSessionItem (session);
                }

                App.StorageManager.Save (AppConstants.LastUpdate_SessionsForSection + CurrentEventId, lastUpdate);
            }

            if (content.SessionSpeakerLinks != null)
            {
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_SessionSpeakerLinksForEvent + CurrentEventId) ?? "0";
                foreach (var item in content.SessionSpeakerLinks)
                {
                    if (item.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = item.LastUpdate;
                    
                    if (item.isActive == 0)
                        await App.Database.DeleteSessionSpeakerLink (item);
                    else
                        await App.Database.SaveSessionSpeakerLink (item);
                }

                App.StorageManager.Save (AppConstants.LastUpdate_SessionSpeakerLinksForEvent + CurrentEventId, lastUpdate);
            }

            if (content.Speakers != null)
            {
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_SpeakersForSection + CurrentEventId) ?? "0";
                foreach (var item in content.Speakers)
                {
                    if (item.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = item.LastUpdate;
                    
                    if (item.isActive == 0)
                        await App.Database.DeleteSpeakerItem (item);
                    else
                        await App.Database.SaveSpeakerItem (item);
                }

                App.StorageManager.Save (AppConstants.LastUpdate_SpeakersForSection + CurrentEventId, lastUpdate);
            }

            if (content.Maps != null)
            {
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_MapsForSection + CurrentEventId) ?? "0";
                foreach (var item in content.Maps)
                {
                    if (item.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = item.LastUpdate;
                    
                    if (item.isActive == 0)
                        await App.Database.DeleteMapAsync (item);
                    else
                        await App.Database.SaveMapAsync (item);
                }

                App.StorageManager.Save (AppConstants.LastUpdate_MapsForSection + CurrentEventId, lastUpdate);
            }

            if (content.MapAreas != null)
            {
                lastUpdate = App.StorageManager.StringForKey (AppConstants.LastUpdate_MapAreasForSection + CurrentEventId) ?? "0";
                foreach (var item in content.MapAreas)
                {
                    if (item.LastUpdate.CompareTo (lastUpdate) > 0)
                        lastUpdate = item.LastUpdate;
                    
                    if (item.isActive == 0)
                        await App.Database.DeleteMapAreaAsync (item);
                    else
                        await App.Database.SaveMapAreaAsync (item);
                }

                App.StorageManager.Save (AppConstants.LastUpdate_MapAreasForSection + CurrentEventId, lastUpdate);
            }

            // The flag is set only after every collection has been written, so navigation never
            // runs ahead of the database.
            AllContentFetched = true;
            NavigateToDetails ();
        }
	}
}
