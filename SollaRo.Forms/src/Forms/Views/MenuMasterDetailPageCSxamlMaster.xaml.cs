/*
 * Builds the master pane of a master-detail page. The constructor first lets the XAML create the
 * controls, then starts two async loads that it does not await, so it returns before any data
 * arrives. Both loads read the current event id from storage. One load turns the event's sections
 * into numbered menu entries. The other either fills the banner-ad view or hides it, and then
 * loads the event's banner image into the logo image.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SollaRo.Forms.Models;

namespace SollaRo.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuMasterDetailPageCSxamlMaster : ContentPage
    {
        public ListView ListView;

        public MenuMasterDetailPageCSxamlMaster()
        {
            InitializeComponent();
            // This assignment must follow InitializeComponent, since that call is what creates
            // MenuItemsListView.
            ListView = MenuItemsListView;
            
            LoadData();
            LoadEventLogoImageAsync();
        }

        async void LoadEventLogoImageAsync()
        {
            // Guid.Parse throws if the stored value is null or is not a valid GUID.
            var eventId = Guid.Parse(App.StorageManager.StringForKey(AppConstants.kCurrentEventId));
            var curEvent = await App.Database.GetEventAsync(eventId);

            var ads = await App.Database.GetBannerAdsForMainMenuAsync(eventId);
            // A null or empty ad list hides the banner view instead of leaving it blank.
            if (ads != null && ads.Count != 0)
            {
                ViewBannerAd.SetAds(ads);
            }
            else
            {
                ViewBannerAd.IsVisible = false;
            }

            // The image is stored under the path segments event id, then "Images".
            App.FileHelper.LoadImageFromUrl(curEvent.BannerURL, EventLogoImage, new List<string>() { curEvent.Id.ToString(), "Images" }, 
                null, true, true);
        }

        async void LoadData()
        {
            var eventId = Guid.Parse(App.StorageManager.StringForKey(AppConstants.kCurrentEventId));
            List<SectionItem> sections = await App.Database.GetSectionsForEventAsync(eventId);

            // Ids are 1-based in section order, so three sections get 1, 2 and 3.
            int id = 1;
            List<MenuMasterDetailPageCSxamlMenuItem> menuItemsData = new List<MenuMasterDetailPageCSxamlMenuItem>();
            foreach (var section in sections)
            {
                // The object initializer runs after the parameterless constructor, so TargetType
                // here replaces that constructor's default.
                MenuMasterDetailPageCSxamlMenuItem menuItem = new MenuMasterDetailPageCSxamlMenuItem
                {
                    Id = id++,
                    Title = section.Name,
                    IconURL = section.IconURL,
                    SectionId = section.Id,
                    SectionType = section.SectionType,
                    TargetType = typeof(ItemListPage),
                };

                menuItemsData.Add(menuItem);
            }
            // A plain List is assigned once, so the ListView is not told about later changes to
            // it.
            MenuItemsListView.ItemsSource = menuItemsData;
        }
    }
}
