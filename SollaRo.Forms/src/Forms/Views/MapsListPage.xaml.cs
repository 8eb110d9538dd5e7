/*
 * Shows the maps of one section as a list. The constructor starts an async load, then hooks row
 * selection. Loading syncs the section's maps from the web API into the local database using a
 * stored per-section update stamp. It then rebuilds the list from the database in SortOrder, with
 * each map's area count as the subtitle, and fills the banner ad view. Picking a row opens that
 * map's interactive view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using SollaRo.Forms.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SollaRo.Forms.Views
{
    public class MapAreaListItem
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public object Model { get; set; }
        public bool isSession { get; set; }
    }
    public class iOSMapLayout : AbsoluteLayout
    {
        public string MyCustomName { get; set; }
    }
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MapsListPage : ContentPage
    {
        SelrorioApiHelper apiHelper;
        List<MapItem> items;
        public MapsListPage(Guid sectionId)
        {
            InitializeComponent();
            apiHelper = new SelrorioApiHelper (null, null);
            // LoadData is async void, so the constructor goes on at its first await and the list
            // fills in later.
            LoadData (sectionId);
            MapListView.ItemSelected += MapListView_ItemSelected;
        }

        async void MapListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting SelectedItem to null after navigation fires this handler again with null,
            // which ends here; clearing it lets the same row be picked again.
            if (e.SelectedItem == null) {
                return;
            }
            var item = e.SelectedItem as ListViewItemWithTitleAndSubtitle;
            AnalyticsTracker.TrackSelectedItem (item.Model as MapItem);
            await Navigation.PushAsync (new InteractiveMapView (item.Model as MapItem));
            ((ListView)sender).SelectedItem = null;
        }

        async void LoadData (Guid id)
        {
            Title = await App.Database.GetSectionNameForIdAsync (id);

            await App.Database.GetMapsForSectionAsync (id);

            var kLastUpdate = id.ToString () + "_LastUpdate";
            // The key is per section, and "0" is the starting stamp when none is stored.
            var lastUpdate = App.StorageManager.StringForKey (kLastUpdate) ?? "0";

            List<MapItem> webData = await apiHelper.GetMapsForSectionAsync (id, lastUpdate);

            foreach (MapItem item in webData) {
                // Keeps the largest stamp by string order: starting from "0", stamps "5" then "3"
                // leave "5".
                if (item.LastUpdate.CompareTo (lastUpdate) > 0) {
                    lastUpdate = item.LastUpdate;
                }
                // An isActive of 0 deletes the map locally, and any other value saves it.
                if (item.isActive != 0) {
                    await App.Database.SaveMapAsync (item);
                } else {
                    await App.Database.DeleteMapAsync (item);
                }
            }

            // Saved only after every item is handled, so the next load passes the newest stamp to
            // the API.
            App.StorageManager.Save (kLastUpdate, lastUpdate);

            var localData = await App.Database.GetMapsForSectionAsync (id);
            items = localData.OrderBy (n => n.SortOrder).ToList ();

            var list = new List<ListViewItemWithTitleAndSubtitle> ();
            foreach (MapItem item in items) {
                var mapAreas = await App.Database.GetMapAreasForMapIdAsync (item.Id);
                list.Add (new ListViewItemWithTitleAndSubtitle {
                    Title = item.Name,
                    Subtitle = mapAreas.Count + " Locations",
                    Model = item
                });
            }
            MapListView.ItemsSource = list;

            var ads = await App.Database.GetBannerAdsForSectionAsync (id);
            ViewBannerAd.SetAds (ads);
        }
    }
}
