/*
 * Each test starts a fresh device and walks one user-facing job end to end. The jobs are launch,
 * browsing and offline, search, the update prompt, the saved-events strip, the event selection
 * rules, and the splash sequence. Assertions read the screen through Device.Rows and Screen, and
 * read stored state through App.Database and App.StorageManager. The server and AppSettings
 * outlive each test. Changes to them, such as latency or the API base URL, are undone in finally
 * so later tests see the normal server.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using SollaRo.Forms;
using SollaRo.Forms.Models;
using SollaRo.Forms.ViewModels;
using SollaRo.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace SollaRo.Tests
{
    /// <summary>One test a job, through the app as MainActivity starts it.</summary>
    public class JobTests
    {
        /// <summary>
        /// These must match the replacement server's data. SummitId is compared with the value
        /// stored under kCurrentEventId.
        /// </summary>
        const string Summit = "Northwind Tech Summit 2027";
        const string SummitId = "e0000000-0000-0000-0000-000000000001";

        [Fact]
        public async Task StartShowsEventSelectionInANavigationPageAndStartsAppCenter()
        {
            var device = await Device.Start();

            // The cast throws unless MainPage is a NavigationPage. Its root must be the selection
            // page.
            Assert.IsType<EventSelectionPage>(await device.Run(() => ((NavigationPage)Application.Current.MainPage).RootPage));
            Assert.Contains(typeof(Microsoft.AppCenter.Analytics.Analytics), AppCenter.StartedServices);
            Assert.Contains(typeof(Microsoft.AppCenter.Crashes.Crashes), AppCenter.StartedServices);
        }

        [Fact]
        public async Task BrowsingListsTheServicesEventsAndOfflineShowsTheNoConnectionMessage()
        {
            var device = await Device.Start();
            // Assert.Equal compares in order, so the rows must follow the server's order. Each row
            // reads as name, dates and place.
            Assert.Equal(new[] {
                "Northwind Tech Summit 2027 | May 4-5, 2027 | Lisbon, Portugal", "Contoso Design Week | June 14-18, 2027 | Oslo, Norway",
                "Fabrikam Health Forum | September 1-2, 2027 | Madrid, Spain", "Adventure Works Expo | October 20-22, 2027 | Austin, Texas" },
                device.Rows(await device.Find<ListView>("EventsListView")));
            Assert.DoesNotContain("Cannot connect", await device.Screen());

            // A second of latency keeps the loading placeholder on screen long enough for
            // ScreenShows to see it.
            Device.Server.Latency = TimeSpan.FromSeconds(1);
            try
            {
                device = await Device.Restart();
                await device.ScreenShows("(Loading Events...)");
            }
            finally { Device.Server.Latency = TimeSpan.Zero; }
            // Once the latency is reset, all four events load and the placeholder goes away.
            await device.Until(() => device.Rows(device.Top.FindByName<ListView>("EventsListView")).Length == 4);
            Assert.DoesNotContain("(Loading Events...)", await device.Screen());

            // Airplane mode is set before launch, so the app is offline from its first
            // connectivity check.
            device = await Device.Start(() => Plugin.Connectivity.Connectivity.AirplaneMode = true);
            Assert.Contains("Cannot connect to internet. Please ensure you have an active network connection and try again.", await device.Screen());
        }

        [Fact]
        public async Task SearchListsMatchesShowsNoResultsAndClearingRestoresTheList()
        {
            var device = await Device.Start();
            var searchBar = await device.Find<SearchBar>("EventSearchBar");
            var list = await device.Find<ListView>("EventsListView");
            // Setting Text and running SearchCommand in one main-looper call acts like a user
            // typing and then submitting.
            async Task Search(string text) => await device.Run(() => { searchBar.Text = text; searchBar.SearchCommand.Execute(null); });

            // "NORWAY" finds Contoso only through its location "Oslo, Norway", which shows that
            // search is case-insensitive and looks at the location.
            await Search("NORWAY");
            await device.Until(() => device.Rows(list).Length == 1);
            Assert.StartsWith("Contoso Design Week", device.Rows(list)[0]);

            await Search("no such event");
            await device.ScreenShows("No events were found for your search.");
            Assert.Empty(device.Rows(list));

            // An empty search brings back all four rows without any wait.
            await Search("");
            Assert.Equal(4, device.Rows(list).Length);
            Assert.DoesNotContain("No events were found", await device.Screen());

            // The page comes back on screen and loads its list again; clearing a search still lists each event once.
            await device.Run(() => device.Top.Navigation.PushAsync(new ContentPage()));
            await device.Run(() => device.Top.Navigation.PopAsync());
            // The pop brings the page back and it reloads its list. The search below then runs
            // against the reloaded data.
            await device.Until(() => device.Rows(list).Length == 4);
            await Search("NORWAY");
            await device.Until(() => device.Rows(list).Length == 1);
            await Search("");
            Assert.Equal(4, device.Rows(list).Length);
        }

        [Fact]
        public async Task ANewerBuildAsksForTheUpdateAndOkOpensTheStore()
        {
            var device = await Device.Start();

            // Every fresh start is expected to raise this alert. Accepting it is what should open
            // the store.
            await device.Answer("Update Available", true);

            // Opening the store is seen as the line the launcher writes to the captured console
            // output.
            await device.Until(() => Device.Output.Contains("Browser opens " + AppSettings.URL_ANDROID_STORE));
        }

        [Fact]
        public async Task SavedEventsStripCountsEditsDeletesAndOpensItsTiles()
        {
            var device = await Device.Start();
            await device.OpenEvent(Summit);
            await device.OpenSection<EventSelectionPage>("Change Event");
            await device.ScreenShows("Saved Events (1)");
            var strip = await device.Find<StackLayout>("ScrollviewContent");
            // One saved event gives one Grid tile holding one EditPanel. Single throws if there
            // are more.
            var panel = await device.Run(() => ((Grid)strip.Children.Single()).Children.OfType<EditPanel>().Single());
            var edit = await device.Find<Button>("ButtonEditSavedEvents");

            // The edit button toggles: first the panels fade fully in and the button reads Done,
            // then they hide and it reads Edit again.
            await device.Run(() => edit.Command.Execute(null));
            await device.Until(() => panel.IsVisible && panel.Opacity == 1 && edit.Text == "Done");
            await device.Run(() => edit.Command.Execute(null));
            await device.Until(() => !panel.IsVisible && edit.Text == "Edit");

            // Tapping the tile itself reopens the stored event through the splash to its digest.
            await device.Tap(await device.Run(() => (View)strip.Children.Single()));
            await device.Until(() => device.Top is EventSplashPage);
            await device.Until(() => device.Top is EventDigestPage, 30);
            await device.OpenSection<EventSelectionPage>("Change Event");
            await device.ScreenShows("Saved Events (1)");
            strip = await device.Find<StackLayout>("ScrollviewContent");
            await device.Tap(await device.Run(() => ((Grid)strip.Children.Single()).Children.OfType<EditPanel>().Single().Content));
            await device.Answer("Delete Saved Event?", true);

            await device.ScreenShows("Saved Events (0)");
            // The stored event row is gone too, not just its tile.
            Assert.Empty(await App.Database.GetEventsAsync());
            await device.ScreenShows("You don't have any saved events.");
        }

        [Fact]
        public async Task SelectingRefusesInactiveAndMovedEventsStoresTheCurrentOneAndPrefersASavedCopy()
        {
            var device = await Device.Start();

            // A first download that fails on a server error brings the selection page back.
            AppSettings.API_BASE_URL = Device.Server.BaseUrl.Replace("/api", "/down");
            // The finally restores the base URL even if the wait times out, so the steps below
            // reach the working API.
            try
            {
                await device.SelectEvent(Summit);
                await device.Answer("Download Event", true);
                // Waiting for the alert before restoring ensures the failing request used the
                // broken URL.
                await device.Until(() => Launcher.DeviceLauncher.OpenAlerts.Any(a => a.Title == "Unavailable"));
            }
            finally { AppSettings.API_BASE_URL = Device.Server.BaseUrl; }
            await device.Answer("Unavailable", true);
            await device.Until(() => device.Top is EventSelectionPage);

            // Fabrikam is expected to be refused with the Unavailable alert.
            await device.SelectEvent("Fabrikam Health Forum");
            await device.Answer("Download Event", true);
            await device.Answer("Unavailable", true);
            await device.SelectEvent("Adventure Works Expo");
            await device.Answer("Download Event", true);
            // A moved event's message names the app it moved to.
            await device.Until(() => Launcher.DeviceLauncher.OpenAlerts.Any(a => a.Message == "This Event has moved to another App: Adventure Works Events"));
            await device.Answer("Unavailable", true);
            // After three refusals nothing is stored as the current event.
            Assert.Null(await device.Run(() => App.StorageManager.StringForKey(AppConstants.kCurrentEventId)));

            await device.SelectEvent(Summit);
            await device.Answer("Download Event", true);
            await device.Until(() => device.Top is EventSplashPage);
            // A successful selection stores the summit's id and both of its splash screens.
            Assert.Equal(SummitId, await device.Run(() => App.StorageManager.StringForKey(AppConstants.kCurrentEventId)));
            Assert.Equal(2, (await App.Database.GetSplashScreensForEventAsync(Guid.Parse(SummitId))).Count);

            await device.Until(() => device.Top is EventDigestPage, 30);
            await device.OpenSection<EventSelectionPage>("Change Event");
            // The summit already has a saved copy, so selecting it goes straight to the splash
            // without a Download Event alert.
            await device.SelectEvent(Summit);
            await device.Until(() => device.Top is EventSplashPage);
            Assert.DoesNotContain(Launcher.DeviceLauncher.OpenAlerts, a => a.Title == "Download Event");
        }

        [Fact]
        public async Task SplashShowsImagesInTheDevicesOrientationThenStoresContentAndShowsTheMenu()
        {
            // The rotation is set before launch, so the splash picks the landscape variant of each
            // image.
            var device = await Device.Start(() => Android.Views.Display.CurrentRotation = Android.Views.SurfaceOrientation.Rotation90);
            await device.SelectEvent(Summit);
            await device.Answer("Download Event", true);
            await device.Until(() => device.Top is EventSplashPage);
            var splash = await device.Find<Image>("SplashImage");

            // Each image is waited for in turn, so they must appear in this order.
            await device.Until(() => splash.Source is UriImageSource u && u.Uri.AbsolutePath.EndsWith("splash-welcome-landscape.png"));
            await device.Until(() => splash.Source is UriImageSource u && u.Uri.AbsolutePath.EndsWith("splash-sponsors-landscape.png"));
            await device.Until(() => device.Top is EventDigestPage, 30);

            // The digest becomes the menu's root instead of being pushed over the splash, so the
            // stack holds one page.
            Assert.Equal(1, await device.Run(() => device.Menu.Navigation.NavigationStack.Count));
            var sessions = await App.Database.GetSessionsForSectionAsync(Guid.Parse("5ec00000-0000-0000-0000-000000000004"));
            Assert.Equal(new[] { "Opening Keynote", "Cloud Patterns", "Data at Scale", "Mobile Futures", "Closing Panel" }, sessions.Select(s => s.Title));
            // Each session the batch updated fetches its details when first opened, whatever order the batch came in.
            Assert.All(sessions, s => Assert.True(s.ShouldUpdateDescription, s.Title));
            // The captured console output must not contain the text "Last Year".
            Assert.DoesNotContain("Last Year", Device.Output);
        }
    }
}
