/*
 * Shows the attendees of one section as a list grouped by first letter. The constructor starts
 * GetData without awaiting it and subscribes to item selection. GetData downloads changes made
 * since a per-section marker, saves active items and deletes inactive ones locally, stores the
 * newest marker, then reloads the section from the database and builds letter groups styled with
 * the current event's header colours. Selecting an attendee opens a details page built from that
 * attendee's HTML.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SollaRo.Forms.Models;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;

namespace SollaRo.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AttendeesPage : ContentPage
	{
		SelrorioApiHelper apiHelper;

		public AttendeesPage(Guid sId)
		{
            InitializeComponent();

			apiHelper = new SelrorioApiHelper(null, null);
            // GetData is async void, so the constructor returns before the title and list are
            // filled.
            GetData(sId);

            AttendeesListView.ItemSelected += AttendeesListView_ItemSelected;
		}

		async void AttendeesListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
            // Clearing the selection at the end of this handler raises the event again with a null
            // item, and this return ends that second call.
            if (e.SelectedItem == null)
            {
                return;
            }
            AttendeeItem at = e.SelectedItem as AttendeeItem;
            AnalyticsTracker.TrackSelectedItem(at);
            ItemHtmlParser parser = new ItemHtmlParser();
            ItemDetailsPage itemPage = new ItemDetailsPage(await parser.GetAttendeeItemHtmlAsync(at));
            await Navigation.PushAsync(itemPage);

            ((ListView)sender).SelectedItem = null;
		}

		public async void GetData(Guid SectionID)
		{

			Title = await App.Database.GetSectionNameForIdAsync(SectionID);

            var theList = await App.Database.GetAttendeesForSectionAsync(SectionID);

			var kLastUpdate = SectionID.ToString() + "_LastUpdate";

			// With no stored marker, "0" is sent, so the first call asks for changes from that
			// value.
			var lastUpdate = App.StorageManager.StringForKey(kLastUpdate) ?? "0";

			//API HELPER AND DOWNLOAD

			List<AttendeeItem> updates = await apiHelper.GetAttendeesForSectionAsync(SectionID, lastUpdate);

			foreach (AttendeeItem item in updates)
			{
				// Keeps the greatest LastUpdate by string comparison, so the next call asks only
				// for newer changes.
				if (item.LastUpdate.CompareTo(lastUpdate) > 0)
				{
					lastUpdate = item.LastUpdate;
				}

				// An isActive of zero means the item is removed, so its local copy is deleted.
				if (item.isActive != 0)
				{
					await App.Database.SaveAttendeeItem(item);
				}
				else
				{
					await App.Database.DeleteAttendeeItem(item);
				}
			}

			App.StorageManager.Save(kLastUpdate, lastUpdate);

            // The list is read again so it reflects the saves and deletes above.
            theList = await App.Database.GetAttendeesForSectionAsync(SectionID);

            var theAttendeeItems = theList.OrderBy(n => n.DisplayName).ToList();

            ListViewGroupItem<AttendeeItem> currentGroup = new ListViewGroupItem<AttendeeItem>();

            ObservableCollection<ListViewGroupItem<AttendeeItem>> groups = new ObservableCollection<ListViewGroupItem<AttendeeItem>>();
            // A current event id must already be stored, or Guid.Parse throws.
            Guid eId = Guid.Parse(App.StorageManager.StringForKey(AppConstants.kCurrentEventId));

            EventItem currentEvent = await App.Database.GetEventAsync(eId);

            foreach (AttendeeItem item in theAttendeeItems)
            {
                // Each DisplayName must be non-empty for the first-letter lookup.
                String itemFirstLetter = item.DisplayName[0].ToString().ToUpper();

                // For sorted names "Adam", "Alice", "Ben", "Adam" starts group A, "Alice" joins
                // it, and "Ben" closes A and starts B.
                if (String.IsNullOrEmpty(currentGroup.Name) || itemFirstLetter.CompareTo(currentGroup.Name) != 0)
                {
                    // Add CurrentGroup
                    if (currentGroup.Count > 0)
                    {
                        // The count check skips the empty placeholder group that exists before the
                        // first item.
                        groups.Add(currentGroup);
                    }
                    // Create new Group
                    currentGroup = new ListViewGroupItem<AttendeeItem>() { Name = itemFirstLetter, TextColor = "#" + currentEvent.HeaderForegroundColor, BackgroundColor = "#" + currentEvent.HeaderBackgroundColor };

                }
                // Add item to group.
                currentGroup.Add(item);
            }

            // The last group is never closed inside the loop, so it is added here.
            if (currentGroup.Count > 0)
            {
                groups.Add(currentGroup);
            }

            AttendeesListView.ItemsSource = groups;

            var banners = await App.Database.GetBannerAdsForSectionAsync(SectionID);

            ViewBannerAd.SetAds(banners);
		}

		/// <summary>
		/// Only builds the UI, with no section to load.
		/// </summary>
		public AttendeesPage()
		{
			InitializeComponent();
		}
        
    }
}
