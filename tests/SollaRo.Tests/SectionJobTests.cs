/*
 * End-to-end tests drive the app through a shared Device helper and check each menu section of one
 * event: the menu, the digest, the lists with their groups and banner ads, the details pages, the
 * venue maps and the banner rotation. Each test starts from the event's menu, opens a section, and
 * asserts on the rows, the page now on top, or the HTML the details web view shows. Side effects
 * such as the browser opening or analytics calls are checked as text in Device.Output. The tests
 * read only the part of Output written after a marker position, so earlier tests' lines do not
 * count. Rows added to Device.Server.Data are always removed again, because that data is static
 * and shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SollaRo.Forms;
using SollaRo.Forms.Models;
using SollaRo.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace SollaRo.Tests
{
    /// <summary>One test a job of an event's menu and sections, through the app as MainActivity starts it.</summary>
    public class SectionJobTests
    {
        /// <summary>
        /// Same id as the EventID written into the rows below, so rows and analytics lines can be
        /// matched to this event.
        /// </summary>
        static readonly Guid SummitId = Guid.Parse("e0000000-0000-0000-0000-000000000001");

        /// <summary>
        /// The digest page names its web view "DigestWebView" and every other page uses
        /// "DetailsWebView". The cast throws if the source holds a URL instead of HTML, so pages
        /// that load an address, such as "Event Website", are read through UrlWebViewSource
        /// instead.
        /// </summary>
        static string Html(Page page) => ((HtmlWebViewSource)page.FindByName<WebView>(page is EventDigestPage ? "DigestWebView" : "DetailsWebView").Source).Html;

        /// <summary>
        /// Internal so other test classes can reuse it. It gets its result only after the top page
        /// has become an ItemDetailsPage, so it works right after a tap or link that pushes
        /// details.
        /// </summary>
        internal static async Task<string> DetailsHtml(Device device)
        {
            await device.Until(() => device.Top is ItemDetailsPage);
            // The page is read inside device.Run, like every other UI access in these tests.
            return await device.Run(() => Html(device.Top));
        }

        /// <summary>A link between the session and Ada Lovelace, as a row of the service's data.</summary>
        static string LinkToAda(string sessionId) => "{\"Id\":\"11c00000-0000-0000-0000-000000000006\",\"SessionID\":\"" + sessionId +
            "\",\"SpeakerID\":\"5be00000-0000-0000-0000-000000000001\",\"LastUpdate\":\"2027-02-01T00:00:00\",\"SortOrder\":6,\"isActive\":1,\"EventID\":\"e0000000-0000-0000-0000-000000000001\"}";

        /// <summary>Opens an item's details while the service holds one more row, changed since the download.</summary>
        static async Task<string> DetailsWithServiceRow(Device device, string list, string row, Func<Task> open)
        {
            // The parsed node is kept so the finally block can remove exactly this instance from
            // the array.
            var node = System.Text.Json.Nodes.JsonNode.Parse(row);
            // The row is added after the app has downloaded its data. The assertions that find
            // this row's content therefore show that opening details fetches from the service
            // again.
            Device.Server.Data[list].AsArray().Add(node);
            // The finally block removes the row even when opening or reading fails, so later tests
            // see the server data unchanged.
            try
            {
                await open();
                return await DetailsHtml(device);
            }
            finally { Device.Server.Data[list].AsArray().Remove(node); }
        }

        /// <summary>
        /// Assertions run in order: the menu rows, the icons, the logo and the ad, then each
        /// section type, and the "Change Event" step last because it leaves the event.
        /// </summary>
        [Fact]
        public async Task MenuListsSectionsWithIconsLogoAndAdsAndOpensEachSectionType()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var master = (MenuMasterDetailPageCSxamlMaster)device.Menu.Master;
            // The flyout is opened before the test waits for the last menu row to appear on
            // screen.
            await device.Run(() => device.Menu.IsPresented = true);

            await device.ScreenShows("Change Event");
            Assert.Equal(new[] { "Home", "Attendees", "Speakers", "Schedule", "Exhibitors", "Resources", "Venue Maps", "Event Website", "Change Event" },
                device.Rows(master.ListView));
            var icons = await device.Run(() => master.ListView.ItemsSource.Cast<MenuMasterDetailPageCSxamlMenuItem>().Select(m => m.IconURL).ToList());
            // Each icon must end in a lowercase-letter name, e.g. "/icon-home.png" matches but a
            // name with a digit does not.
            Assert.All(icons, icon => Assert.Matches(@"/icon-[a-z]+\.png$", icon));
            await device.Until(() => master.FindByName<Image>("EventLogoImage").Source is FileImageSource logo && logo.File.EndsWith("banner-nts27.png"));
            // The banner rotates, so either of the two ads counts; CurrentAd may still be null at
            // first.
            await device.Until(() => new[] { "Northwind Cloud", "Contoso Coffee" }.Contains(master.FindByName<BannerAdView>("ViewBannerAd").CurrentAd?.Name));

            await device.OpenSection<AttendeesPage>("Attendees");
            await device.OpenSection<SpeakersPage>("Speakers");
            await device.OpenSection<ScheduleDaysListPage>("Schedule");
            await device.OpenSection<ExhibitorsPage>("Exhibitors");
            await device.OpenSection<ContentListPage>("Resources");
            await device.OpenSection<MapsListPage>("Venue Maps");
            await device.OpenSection<EventDigestPage>("Home");
            // "Event Website" opens a details page that loads an address, which is why its source
            // is read as UrlWebViewSource rather than through Html.
            var website = await device.OpenSection<ItemDetailsPage>("Event Website");
            Assert.Equal("https://www.example.org/summit", await device.Run(() => ((UrlWebViewSource)website.FindByName<WebView>("DetailsWebView").Source).Url));
            await device.Run(() => device.Menu.Navigation.PopAsync());

            // Changing the event must clear the stored current event id and leave a single page on
            // the navigation stack.
            await device.OpenSection<EventSelectionPage>("Change Event");
            Assert.Null(App.StorageManager.StringForKey(AppConstants.kCurrentEventId));
            Assert.Single(await device.Run(() => device.Top.Navigation.NavigationStack.ToList()));
        }

        /// <summary>
        /// The digest HTML must have its scripts inlined: the library text is present and the "##
        /// REPLACE ##" placeholder is gone.
        /// </summary>
        [Fact]
        public async Task DigestInlinesScriptsAndItsLinksOpenItemsSectionsAndTheBrowser()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var digest = (EventDigestPage)await device.Run(() => device.Top);
            await device.Until(() => digest.FindByName<WebView>("DigestWebView").Source != null);
            var html = await device.Run(() => Html(digest));
            Assert.Contains("Welcome to the Northwind Tech Summit", html);
            Assert.Contains("jQuery", html);
            Assert.DoesNotContain("## REPLACE ##", html);
            var webView = await device.Run(() => digest.FindByName<WebView>("DigestWebView"));

            // One link per item kind; each must open an ItemDetailsPage whose HTML names the item.
            foreach (var (link, shows) in new[] {
                ("linkback://session/5e550000-0000-0000-0000-000000000001", "Opening Keynote"),
                ("linkback://speaker/5be00000-0000-0000-0000-000000000001", "Ada Lovelace"),
                ("linkback://exhibitor/e7b00000-0000-0000-0000-000000000001", "Acme Robotics"),
                ("linkback://contentlistitem/c0100000-0000-0000-0000-000000000001", "Attendee Guide"),
                ("linkback://attendee/a7e00000-0000-0000-0000-000000000001", "Carol Diaz") })
            {
                await device.Follow(webView, link);
                Assert.Contains(shows, await DetailsHtml(device));
                await device.Run(() => device.Top.Navigation.PopAsync());
                // After popping, the same digest instance must be on top again before the next
                // link is followed.
                await device.Until(() => device.Top == digest);
            }

            // A section link opens that section's list page rather than a details page.
            await device.Follow(webView, "linkback://section/5ec00000-0000-0000-0000-000000000003");
            await device.Until(() => device.Top is SpeakersPage);
            await device.Run(() => device.Top.Navigation.PopAsync());

            // Only output after this point is checked, so errors from earlier steps cannot fail or
            // pass the final assertion.
            var outputBefore = Device.Output.Length;
            // A relative link must neither navigate nor throw. Only the absolute https link goes
            // to the browser and is logged to analytics with the event id.
            await device.Follow(webView, "agenda.html");
            await device.Follow(webView, "https://www.example.org/summit");
            await device.Until(() => Device.Output.Contains("Browser opens https://www.example.org/summit"));
            await device.Until(() => Device.Output.Contains("Analytics: URL {EventID=" + SummitId));
            Assert.DoesNotContain("Unhandled on the main thread", Device.Output.Substring(outputBefore));
        }

        [Fact]
        public async Task AttendeesSyncGroupShowAdsAndOpenDetails()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var list = await device.OpenSectionList<AttendeesPage>("Attendees", "AttendeesListView");

            // Group headers are single letters, and their rows are indented by two spaces under
            // them.
            Assert.Equal(new[] { "C", "  Carol Diaz", "  Chris Evans", "D", "  Dana Fox", "E", "  Eve Green" }, device.Rows(list));
            Assert.Equal("#2C3E50", await device.Run(() => ((Forms.Models.ListViewGroupItem<AttendeeItem>)list.ItemsSource.Cast<object>().First()).BackgroundColor));
            await device.Until(() => device.Top.FindByName<BannerAdView>("ViewBannerAd").CurrentAd?.Name == "Contoso Coffee");
            // A successful sync stores its time under the key "<section id>_LastUpdate".
            Assert.Equal("2027-01-10T10:00:00", App.StorageManager.StringForKey("5ec00000-0000-0000-0000-000000000002_LastUpdate"));

            await device.Select<AttendeeItem>(list, a => a.DisplayName == "Dana Fox");
            var html = await DetailsHtml(device);
            Assert.Contains("Dana Fox", html);
            Assert.Contains("Tailspin", html);
        }

        [Fact]
        public async Task SpeakersSyncGroupShowAdsAndOpenDetailsWithSessionsAndAttachments()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var list = await device.OpenSectionList<SpeakersPage>("Speakers", "SpeakersListView");

            Assert.Equal(new[] { "A", "  Ada Lovelace", "  Alan Turing", "B", "  Barbara Liskov", "G", "  Grace Hopper" }, device.Rows(list));
            // Each section can have its own banner ad, different from the menu's.
            await device.Until(() => device.Top.FindByName<BannerAdView>("ViewBannerAd").CurrentAd?.Name == "Speaker Sponsor");

            // The extra row links a second session to the speaker. The second linkback assertion
            // below passes only through that row.
            var html = await DetailsWithServiceRow(device, "SessionSpeakerLinks", LinkToAda("5e550000-0000-0000-0000-000000000003"),
                () => device.Select<SpeakerItem>(list, s => s.DisplayName == "Ada Lovelace"));
            Assert.Contains("Ada Lovelace is Chief Engineer at Analytical Engines.", html);
            Assert.Contains("linkback://session/5e550000-0000-0000-0000-000000000001", html);
            Assert.Contains("linkback://session/5e550000-0000-0000-0000-000000000003", html);
            // Session times are formatted as weekday, month, day and then a start-end range.
            Assert.Contains("Tuesday, May 4, 9:00 AM - 10:00 AM", html);
            Assert.Contains("Engines Paper", html);
        }

        [Fact]
        public async Task ScheduleCountsDaysShowsTheFullScheduleAndADayGroupedByStart()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var days = await device.OpenSectionList<ScheduleDaysListPage>("Schedule", "ScheduleDaysListView");
            // Each day row counts its sessions: 3 on the first day and 2 on the second.
            Assert.Equal(new[] { "Schedule by Day", "  Tuesday May 4, 2027 | 3 Sessions", "  Wednesday May 5, 2027 | 2 Sessions" }, device.Rows(days));

            var button = await device.Find<Button>("FullScheduleButton");
            // The click is sent through IButtonController because no real touch exists in the
            // test.
            await device.Run(() => ((IButtonController)button).SendClicked());
            // The full list has 9 rows for 5 sessions, so start-time header rows are counted too.
            await device.Until(() => device.Top is ScheduleListPage page && page.Title == "Full Schedule" && device.Rows(page.FindByName<ListView>("ScheduleListView")).Length == 9);
            await device.Run(() => device.Top.Navigation.PopAsync());

            await device.Select<ScheduleDayItem>(days, d => d.Title == "Tuesday May 4, 2027");
            // The title must equal the chosen day, and rows must have loaded, before the list is
            // read.
            await device.Until(() => device.Top is ScheduleListPage page && page.Title == "Tuesday May 4, 2027" && device.Rows(page.FindByName<ListView>("ScheduleListView")).Length > 0);
            var sessions = await device.Find<ListView>("ScheduleListView");
            // Sessions in a day are grouped by start time: three sessions under two headers make
            // five rows.
            Assert.Equal(new[] {
                "Tuesday, May 4, 9:00 AM", "  Opening Keynote | Main Hall | 9:00 AM - 10:00 AM",
                "Tuesday, May 4, 10:30 AM", "  Cloud Patterns | Room A | 10:30 AM - 11:30 AM", "  Data at Scale | Room B | 10:30 AM - 11:30 AM" },
                device.Rows(sessions));

            // The added link ties the speaker to "Cloud Patterns", so the speaker linkback below
            // can only come from the service row.
            var html = await DetailsWithServiceRow(device, "SessionSpeakerLinks", LinkToAda("5e550000-0000-0000-0000-000000000002"),
                () => device.Select<SessionListItem>(sessions, s => s.Name == "Cloud Patterns"));
            Assert.Contains("Cloud Patterns: what the session covers.", html);
            Assert.Contains("linkback://speaker/5be00000-0000-0000-0000-000000000001", html);
            Assert.Contains("Tuesday, May 4, 10:30 AM - 11:30 AM", html);
        }

        [Fact]
        public async Task ExhibitorsSyncGroupAndOpenDetailsWithAttachments()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var list = await device.OpenSectionList<ExhibitorsPage>("Exhibitors", "ExhibitorsListView");
            // An exhibitor row shows its name and booth separated by " | ".
            Assert.Equal(new[] { "A", "  Acme Robotics | B1", "B", "  Blue Yonder | B2", "  Bright Labs | B2" }, device.Rows(list));

            // The extra attachment row is linked to the exhibitor through LinkID. Its file name
            // must appear next to the brochure that was already downloaded.
            var html = await DetailsWithServiceRow(device, "ItemAttachments",
                "{\"Id\":\"a7a00000-0000-0000-0000-000000000005\",\"Title\":\"Acme Price List\",\"ItemURL\":\"https://www.example.org/files/acme-prices.pdf\",\"LastUpdate\":\"2027-02-01T00:00:00\",\"SortOrder\":5,\"isActive\":1,\"EventID\":\"e0000000-0000-0000-0000-000000000001\",\"LinkID\":\"e7b00000-0000-0000-0000-000000000001\"}",
                () => device.Select<ExhibitorListItem>(list, e => e.Name == "Acme Robotics"));
            Assert.Contains("Acme Robotics shows its latest work at booth B1.", html);
            Assert.Contains("acme-brochure.pdf", html);
            Assert.Contains("acme-prices.pdf", html);
        }

        [Fact]
        public async Task ContentListSyncsGroupsAndOpensDetailsOrTheItemsAddress()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var list = await device.OpenSectionList<ContentListPage>("Resources", "ContentListItemListView");
            Assert.Equal(new[] { "A", "  Attendee Guide", "C", "  Code of Conduct", "V", "  Venue Website", "W", "  Wi-Fi Access" }, device.Rows(list));

            // An item that carries an address opens the browser instead of a details page.
            await device.Select<ContentListItem>(list, c => c.Title == "Venue Website");
            await device.Until(() => Device.Output.Contains("Browser opens https://www.example.org/venue"));
            await device.Select<ContentListItem>(list, c => c.Title == "Code of Conduct");
            Assert.Contains("Code of Conduct: everything in one place.", await DetailsHtml(device));
        }

        [Fact]
        public async Task MapsCountLocationsAndTheMapOpensAnExhibitorOrFlipsToAnAreasOccupants()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var maps = await device.OpenSectionList<MapsListPage>("Venue Maps", "MapListView");
            // Each map row counts its locations, and a map with none still shows "0 Locations".
            Assert.Equal(new[] { "Conference Floor | 5 Locations", "Parking | 0 Locations" }, device.Rows(maps));

            await device.Select<ListViewItemWithTitleAndSubtitle>(maps, m => m.Title == "Conference Floor");
            await device.Until(() => device.Top is InteractiveMapView);
            var mapLayout = await device.Find<AndroidMapLayout>("AndroidLayout");
            // The layout has one child more than the five locations; the test waits for all of
            // them.
            await device.Until(() => mapLayout.MapLayout?.Children.Count == 6);
            Assert.True(mapLayout.isActive);
            // Areas are keyed by the text of their first label, e.g. a booth name like "B1" or a
            // room name like "Room A".
            var areas = await device.Run(() => mapLayout.MapLayout.Children.OfType<StackLayout>().ToDictionary(a => ((Label)a.Children[0]).Text));
            // Area bounds are fractions scaled by 360. For "B1", 0.05, 0.6, 0.2 and 0.15 give x
            // 18, y 216, width 72 and height 54.
            Assert.Equal(new Rectangle(0.05 * 360, 0.6 * 360, 0.2 * 360, 0.15 * 360), await device.Run(() => AbsoluteLayout.GetLayoutBounds(areas["B1"])));

            // An area that holds an exhibitor opens that exhibitor's details directly.
            await device.Tap(areas["B1"]);
            Assert.Contains("Acme Robotics", await DetailsHtml(device));
            await device.Run(() => device.Top.Navigation.PopAsync());

            var flip = await device.Find<XFFlipView>("FlipViewControl");
            // An area with several occupants flips the view to a list of its sessions instead of
            // navigating away.
            await device.Tap(areas["Room A"]);
            await device.ScreenShows("Mobile Futures");
            Assert.True(await device.Run(() => flip.IsFlipped && !flip.FrontView.IsVisible));
            Assert.Equal(new[] { "Sessions", "  Cloud Patterns | Tuesday, May 4, 10:30 AM - 11:30 AM", "  Mobile Futures | Wednesday, May 5, 9:00 AM - 10:00 AM" },
                device.Rows(await device.Find<ListView>("LvOccupants")));

            // The back button is reached through the back view's layout: Frame, then StackLayout,
            // then the first child StackLayout. Single throws unless exactly one button is there,
            // so changing that layout breaks this test.
            var back = await device.Run(() => ((StackLayout)((StackLayout)((Frame)flip.BackView).Content).Children[0]).Children.OfType<Button>().Single());
            await device.Run(() => back.Command.Execute(null));
            Assert.True(await device.Run(() => !flip.IsFlipped && flip.FrontView.IsVisible));
        }

        [Fact]
        public async Task ItemDetailsFollowLinkbacksBetweenItemsAndOpenOtherLinksInTheBrowser()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var digest = await device.Run(() => device.Top);
            await device.Follow(digest.FindByName<WebView>("DigestWebView"), "linkback://session/5e550000-0000-0000-0000-000000000001");
            await DetailsHtml(device);
            var session = (ItemDetailsPage)await device.Run(() => device.Top);
            var webView = await device.Run(() => session.FindByName<WebView>("DetailsWebView"));

            await device.Follow(webView, "linkback://speaker/5be00000-0000-0000-0000-000000000001");
            // A linkback from a details page must push a new details page, not reuse the session
            // page.
            await device.Until(() => device.Top is ItemDetailsPage page && page != session);
            Assert.Contains("Ada Lovelace", await DetailsHtml(device));
            await device.Run(() => device.Top.Navigation.PopAsync());

            var outputBefore = Device.Output.Length;
            // A malformed id and a relative link must be ignored without throwing. The slide link
            // opens the browser, and the session page stays on top throughout.
            await device.Follow(webView, "linkback://speaker/not-a-guid");
            await device.Follow(webView, "agenda.html");
            await device.Follow(webView, "https://www.example.org/files/keynote-slides.pdf");
            await device.Until(() => Device.Output.Contains("Browser opens https://www.example.org/files/keynote-slides.pdf"));
            Assert.Same(session, await device.Run(() => device.Top));
            Assert.DoesNotContain("Unhandled on the main thread", Device.Output.Substring(outputBefore));
        }

        [Fact]
        public async Task BannerShowsItsAdsInTurnAndATapTracksAndOpensTheAd()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var banner = await device.Run(() => ((MenuMasterDetailPageCSxamlMaster)device.Menu.Master).FindByName<BannerAdView>("ViewBannerAd"));
            // The ads alternate, and the test follows them through a full round before measuring.
            await device.Until(() => banner.CurrentAd?.Name == "Northwind Cloud");
            await device.Until(() => banner.CurrentAd.Name == "Contoso Coffee", 10);
            // The time is taken on the switch to the second ad, so the next change measures one
            // display interval, expected between 1.5 and 4 seconds.
            var shown = DateTime.UtcNow;
            await device.Until(() => banner.CurrentAd.Name == "Northwind Cloud", 10);
            Assert.InRange((DateTime.UtcNow - shown).TotalSeconds, 1.5, 4);
            await device.Until(() => banner.CurrentAd.Name == "Contoso Coffee", 10);

            // A tap both opens the ad's address in the browser and sends an analytics event
            // carrying the ad's id.
            await device.Tap(banner);
            await device.Until(() => Device.Output.Contains("Browser opens https://www.example.org/ads/contoso"));
            await device.Until(() => Device.Output.Contains("Analytics: Banner Ad {Id=ad000000-0000-0000-0000-000000000002"));

            // An ad that the service sends with no event id.
            var outputBefore = Device.Output.Length;
            // The EventID is cleared and the tap is sent on the UI thread in one step, so the
            // banner cannot switch ads in between.
            await device.Run(() => { banner.CurrentAd.EventID = null; banner.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(banner); });
            // The tap must still open the browser without raising an unhandled error on the main
            // thread.
            await device.Until(() => Device.Output.Substring(outputBefore).Contains("Browser opens https://www.example.org/ads/"));
            Assert.DoesNotContain("Unhandled on the main thread", Device.Output.Substring(outputBefore));
        }
    }
}
