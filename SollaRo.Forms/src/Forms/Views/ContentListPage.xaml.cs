/*
 * Shows one section's content items as a list grouped by first letter and opens the item the user
 * picks. The constructor starts LoadData without awaiting it. LoadData syncs the local database
 * with the server, reads the items back and builds groups coloured from the current event.
 * Selecting a row refreshes a flagged description through the same API helper, then either shows
 * the item as HTML in a details page or opens its external URL.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SollaRo.Forms.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SollaRo.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContentListPage : ContentPage
    {
        SelrorioApiHelper apiHelper;

        public ContentListPage(Guid sectionId)
        {
            InitializeComponent();

            apiHelper = new SelrorioApiHelper(null, null);
            // LoadData is async void, so the constructor returns at its first await and the list
            // is filled later.
            LoadData(sectionId);
            ContentListItemListView.ItemSelected += ContentListItemListView_ItemSelected;
        }

        async void ContentListItemListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end of this handler raises ItemSelected again with a
            // null item, and this return ends that second call.
            if (e.SelectedItem == null)
                return;

            ContentListItem item = e.SelectedItem as ContentListItem;

            AnalyticsTracker.TrackSelectedItem(item);

            if (item.ShouldUpdateDescription) {
                // The server copy replaces the selected object. Clearing its flag and saving it
                // means later selections reuse the stored description.
                item = await apiHelper.GetContentListItemDescriptionAsync(item.Id);
                item.ShouldUpdateDescription = false;
                await App.Database.SaveContentListItem(item);
            }

            // An item with no destination URL is rendered in the app from its HTML. Otherwise the
            // URL is handed to the platform to open.
            if (string.IsNullOrEmpty (item.DestinationURL)) {
                var parser = new ItemHtmlParser ();
                var html = await parser.GetContentListItemHtmlAsync (item);
                await Navigation.PushAsync (new ItemDetailsPage(html));
            }
            else {
                Device.OpenUri (new Uri (item.DestinationURL));
            }

            //Deselect Item
            ((ListView)sender).SelectedItem = null;
        }

        async void LoadData(Guid sectionId)
        {
            // set navigation title
            Title = await App.Database.GetSectionNameForIdAsync(sectionId);

            // get cached
            List<ContentListItem> items = await App.Database.GetContentListItemsForSectionAsync(sectionId);

            // sync with server
            string kLastUpdate = sectionId.ToString() + "_LastUpdate";
            // A section with no stored mark sends "0".
            string lastUpdate = App.StorageManager.StringForKey(kLastUpdate) ?? "0";
            var serverItems = await apiHelper.GetContentListItemsForSectionAsync(sectionId, lastUpdate);
            // The mark moves to the largest LastUpdate by string comparison. For example, with
            // mark "0" and items "1700" and "1650", it ends as "1700".
            foreach(ContentListItem item in serverItems) {
                // update lastupdat time
                if (item.LastUpdate.CompareTo(lastUpdate) > 0)
                    lastUpdate = item.LastUpdate;
                
                // analyze item
                if (item.isActive != 0) {
                    // Fresh server items are flagged so their first selection fetches the
                    // description.
                    item.ShouldUpdateDescription = true;
                    await App.Database.SaveContentListItem(item);
                }
                else {
                    // Items whose isActive is 0 are removed from the local cache.
                    await App.Database.DeleteContentListItem(item);
                }
            }

            // update last update for the section
            App.StorageManager.Save(kLastUpdate, lastUpdate);

            // get clean items list
            items = await App.Database.GetContentListItemsForSectionAsync(sectionId);

            // sort items
            items = items.OrderBy (n => n.Title).ToList();

            // group by start letter
            var groups = new ObservableCollection<ListViewGroupItem<ContentListItem>>();

            // current group
            var currentGroup = new ListViewGroupItem<ContentListItem>();

            // Every group header takes its colours from the current event, with "#" prepended.
            Guid currentEventId = Guid.Parse (App.StorageManager.StringForKey (AppConstants.kCurrentEventId));
            EventItem appEvent = await App.Database.GetEventAsync(currentEventId);

            // group items by first letter
            foreach (ContentListItem item in items) {
                if (item != null) {
                    // The key is the uppercased first character of the title. Because items are
                    // sorted by title, a group is one run of items that share a key: "Apple" and
                    // "Avocado" form group A, and "Banana" starts group B.
                    string key = item.Title [0].ToString ().ToUpper ();

                    // do we need a new group or keep grouping
                    if (string.IsNullOrEmpty (currentGroup.Name) || key.CompareTo (currentGroup.Name) != 0) {
                        // add current group as done
                        if (currentGroup.Count > 0)
                            groups.Add (currentGroup);

                        // start new group
                        currentGroup = new ListViewGroupItem<ContentListItem> {
                            Name = key,
                            TextColor = "#" + appEvent.HeaderForegroundColor,
                            BackgroundColor = "#" + appEvent.HeaderBackgroundColor
                        };
                    }
					
                    // The first item always starts a new group because the initial group has no
                    // name. That empty initial group is never added, because of the Count check.
                    currentGroup.Add (item);
                }
            }

            // add last group
            if (currentGroup.Count > 0)
                groups.Add (currentGroup);

            // add items to ListView
            ContentListItemListView.ItemsSource = groups;

            // Banners
            List<BannerAd> banners = await App.Database.GetBannerAdsForSectionAsync(sectionId);

            // set into banner view
            ViewBannerAd.SetAds (banners);
        }
    }
}
