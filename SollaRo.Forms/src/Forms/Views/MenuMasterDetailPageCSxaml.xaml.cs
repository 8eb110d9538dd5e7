/*
 * Routes taps on the master menu list to new content by reading each item's section type. Home
 * swaps the detail for an event digest page, and change event clears the stored event id and
 * returns to an event selection page. Any other type first loads its section from the database and
 * records it for analytics. It then either swaps the detail for the matching list page, or pushes
 * a web details page.
 */
using System;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SollaRo.Forms.Models;


namespace SollaRo.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuMasterDetailPageCSxaml : Xamarin.Forms.MasterDetailPage
    {
        public MenuMasterDetailPageCSxaml()
        {
            InitializeComponent();
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            MasterPage.ListView.ItemSelected += ListView_ItemSelected;
        }

        async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MenuMasterDetailPageCSxamlMenuItem;
            if (item == null)
                return;


            // ToUpper makes the match case-insensitive, so "Home" and "home" both open the digest.
            var isHomeScreen = item.SectionType.ToUpper() == "HOME";
            if (isHomeScreen)
            {
                Detail = new NavigationPage(new EventDigestPage());
                IsPresented = false;
                MasterPage.ListView.SelectedItem = null;
                return;
            }

            var isChangeEventScreen = item.SectionType.ToUpper() == "CHANGEEVENT";
            if (isChangeEventScreen)
            {
                App.StorageManager.Save(AppConstants.kCurrentEventId, null);
                // Inserting the selection page before the current root makes it the new root, so
                // PopToRootAsync ends on it.
                var startPage = Navigation.NavigationStack[0];
                Navigation.InsertPageBefore(new EventSelectionPage(), startPage);
                await Navigation.PopToRootAsync();
                return;
            }

            // Loaded before the switch because the WEBVIEW case needs the section's
            // DestinationURL.
            var section = await App.Database.GetSectionById(item.SectionId);
            AnalyticsTracker.TrackSelectedItem(section);

            ContentPage page = null;

            // Spaces are removed after upper-casing, so "Content List" matches CONTENTLIST.
            switch (item.SectionType.ToUpper().Replace(" ", ""))
            {
                case "ATTENDEES":
                page = new AttendeesPage(item.SectionId);
                break;
                case "SPEAKERS":
                page = new SpeakersPage(item.SectionId);
                break;
                case "SCHEDULE":
                page = new ScheduleDaysListPage(item.SectionId);
                break;
                case "EXHIBITORS":
				page = new ExhibitorsPage(item.SectionId);
				break;
                case "CONTENTLIST":
				page = new ContentListPage(item.SectionId);
				break;
                case "MAPS":
				page = new MapsListPage(item.SectionId);
				break;
                case "WEBVIEW":
                // This case leaves page null, so Detail is kept and a details page is pushed on
                // top instead.
                GoToItemDetailsWithUrl(section.DestinationURL);
                break;
                default:
                break;
            }

            if (page != null)
            {
                Detail = new NavigationPage(page);
				IsPresented = false;
            }
                        
            // Clearing the selection lets a second tap on the same item raise ItemSelected again.
            MasterPage.ListView.SelectedItem = null;
		}

        async void GoToItemDetailsWithHtml(string html)
        {
            var detailsPage = new ItemDetailsPage();

            detailsPage.LoadHtmlString(html);
            await Navigation.PushAsync(detailsPage);
        }

        async void GoToItemDetailsWithUrl(string url)
        {
            var detailsPage = new ItemDetailsPage();

            detailsPage.LoadUrl(url);
            // The stored current event id must parse as a Guid for this tracking call.
            AnalyticsTracker.TrackSelectedURL(Guid.Parse(App.StorageManager.StringForKey(AppConstants.kCurrentEventId)), url);
            await Navigation.PushAsync(detailsPage);
        }
    }
}
