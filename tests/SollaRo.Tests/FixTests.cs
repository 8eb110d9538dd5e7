/*
 * Drives the app through Device against the replacement events server and checks the mended
 * behaviour from outside. It checks which content stamp the next visit sends, what the default
 * digest shows, and that the saved-events strip can be edited again right after a delete. It also
 * checks that the schedule reads correctly under a German culture and outside UTC. Tests run one
 * at a time and share process-wide state. A test that changes the culture or TZ must put it back
 * in finally, because Device.Start does not reset either.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using SollaRo.Forms;
using SollaRo.Forms.Models;
using SollaRo.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace SollaRo.Tests
{
    /// <summary>The slips mended on the jobs' paths, each seen through the app.</summary>
    public class FixTests
    {
        [Fact]
        public async Task TheNextVisitAsksForEventContentChangedSinceTheStoredStamp()
        {
            var device = await Device.Start();
            await device.OpenEvent("Northwind Tech Summit 2027");
            // The first visit has no stored stamp, so the full-content request ends in 0.
            Assert.Contains("/api/Events/FullContent/e0000000-0000-0000-0000-000000000001/0", Device.Server.Requests);

            // Restart keeps the personal folder, so the app goes straight to the stored event's
            // digest. The 30 seconds allow for its sync.
            device = await Device.Restart();
            await device.Until(() => device.Top is EventDigestPage, 30);

            // The second request carries the stamp stored from the first download instead of 0.
            Assert.Contains("/api/Events/FullContent/e0000000-0000-0000-0000-000000000001/2027-01-15T09:00:00", Device.Server.Requests);
        }

        [Fact]
        public async Task TheDefaultDigestIsFilledFromTheCurrentEvent()
        {
            var device = await Device.Start();
            await device.OpenEvent("Contoso Design Week");
            // The digest's HtmlWebViewSource is checked for the second event opened, so it must
            // follow the current event and not the first one stored.
            var digest = await device.Run(() => device.Top.FindByName<WebView>("DigestWebView"));
            await device.Until(() => digest.Source != null);

            var html = await device.Run(() => ((HtmlWebViewSource)digest.Source).Html);
            Assert.Contains("Contoso Design Week", html);
            Assert.Contains("Oslo, Norway", html);
        }

        [Fact]
        public async Task AfterADeleteEditShowsThePanelsOfTheTilesLeftAtOnce()
        {
            var device = await Device.Start();
            await device.OpenEvent("Northwind Tech Summit 2027");
            await device.OpenSection<EventSelectionPage>("Change Event");
            await device.OpenEvent("Contoso Design Week");
            await device.OpenSection<EventSelectionPage>("Change Event");
            // Both downloads are kept, so the strip counts two before the delete.
            await device.ScreenShows("Saved Events (2)");
            var strip = await device.Find<StackLayout>("ScrollviewContent");
            // The Contoso tile's delete panel is found before the delete, so it can be tapped once
            // edit mode has faded it in.
            var deletePanel = await device.Run(() => strip.Children.Cast<Grid>().SelectMany(g => g.Children.OfType<EditPanel>()).Single(p => p.Model.LongName == "Contoso Design Week"));
            var edit = await device.Find<Button>("ButtonEditSavedEvents");
            await device.Run(() => edit.Command.Execute(null));
            await device.Until(() => deletePanel.Opacity == 1);
            // Only output written after this point is checked, so earlier messages cannot fail the
            // test.
            var outputBefore = Device.Output.Length;
            await device.Tap((View)deletePanel.Content);
            await device.Answer("Delete Saved Event?", true);
            await device.ScreenShows("Saved Events (1)");
            await device.Until(() => edit.Text == "Edit");

            // Execute and the visibility read share one main-looper call, so the last tile's panel
            // must already be visible when Execute returns, before any animation frame runs.
            var shownAtOnce = await device.Run(() =>
            {
                edit.Command.Execute(null);
                return ((Grid)strip.Children.Single()).Children.OfType<EditPanel>().Single().IsVisible;
            });

            Assert.True(shownAtOnce);
            // The panels fading out after the delete outlive the strip that is rebuilt under them.
            await Task.Delay(1000);
            Assert.DoesNotContain("Unhandled on the main thread", Device.Output.Substring(outputBefore));
        }

        [Fact]
        public async Task OnAGermanPhoneTheScheduleCountsEachDayAndOpensItsSessions()
        {
            try
            {
                // The culture is set before launch so the app formats its day labels with it. Day
                // and month names come out in German, while the layout and the word "Sessions"
                // stay as written.
                var device = await Device.Start(() => CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE"));
                await device.OpenEvent("Northwind Tech Summit 2027");
                var days = await device.OpenSectionList<ScheduleDaysListPage>("Schedule", "ScheduleDaysListView");
                Assert.Equal(new[] { "Schedule by Day", "  Dienstag Mai 4, 2027 | 3 Sessions", "  Mittwoch Mai 5, 2027 | 2 Sessions" }, device.Rows(days));

                // Selecting by the German label must still find that day's sessions. The page then
                // shows five rows.
                await device.Select<ScheduleDayItem>(days, d => d.Title == "Dienstag Mai 4, 2027");
                await device.Until(() => device.Top is ScheduleListPage page && page.Title == "Dienstag Mai 4, 2027" && device.Rows(page.FindByName<ListView>("ScheduleListView")).Length == 5);
            }
            finally
            {
                // Puts back the invariant culture that Device's static constructor set, which
                // Start does not reset.
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            }
        }

        [Fact]
        public async Task OnAPhoneOutsideUtcTheScheduleShowsEachSessionAtTheTimeItsDetailsShow()
        {
            // The previous TZ value is kept so finally can restore it, even when it was unset.
            var zone = Environment.GetEnvironmentVariable("TZ");
            try
            {
                var device = await Device.Start(() =>
                {
                    Environment.SetEnvironmentVariable("TZ", "America/New_York");
                    // ClearCachedData makes TimeZoneInfo.Local read TZ again. Without it the
                    // cached UTC zone would stay in effect.
                    TimeZoneInfo.ClearCachedData();
                });
                await device.OpenEvent("Northwind Tech Summit 2027");
                await device.OpenSectionList<ScheduleDaysListPage>("Schedule", "ScheduleDaysListView");
                var button = await device.Find<Button>("FullScheduleButton");
                await device.Run(() => ((IButtonController)button).SendClicked());
                await device.Until(() => device.Top is ScheduleListPage page && device.Rows(page.FindByName<ListView>("ScheduleListView")).Length == 9);
                var sessions = await device.Find<ListView>("ScheduleListView");
                // Under New York time the first header and session still read 9:00 AM. This
                // matches the details page checked next, so both views use the same clock.
                Assert.Equal(new[] { "Tuesday, May 4, 9:00 AM", "  Opening Keynote | Main Hall | 9:00 AM - 10:00 AM" }, device.Rows(sessions).Take(2));

                await device.Select<SessionListItem>(sessions, s => s.Name == "Opening Keynote");
                Assert.Contains("Tuesday, May 4, 9:00 AM - 10:00 AM", await SectionJobTests.DetailsHtml(device));
            }
            finally
            {
                // The cache is cleared again after restoring TZ, so later tests see the original
                // local zone.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
