/*
 * Checks the lower-level rules that the jobs depend on, most of them on a device where the summit
 * has been downloaded. Covered are the platform services (image cache, preferences, orientation,
 * request signing), the HTML template parser, the item HTML builders, incremental sync, day
 * filtering, map areas and linkbacks. App.Database and App.FileHelper are called straight from the
 * test thread. Screen reads and taps go through device.Run. The server's Data and AppSettings are
 * shared by all tests, so each change to them is undone in finally.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using SollaRo.Forms;
using SollaRo.Forms.Data;
using SollaRo.Forms.Models;
using SollaRo.Forms.Views;
using Xamarin.Forms;
using Xunit;

namespace SollaRo.Tests
{
    /// <summary>The rules the jobs rest on, on a device where the summit has been downloaded.</summary>
    public class RuleTests
    {
        static readonly Guid SummitId = Guid.Parse("e0000000-0000-0000-0000-000000000001");
        const string SessionsSection = "5ec00000-0000-0000-0000-000000000004";

        [Fact]
        public async Task AndroidServicesCacheImagesKeepPreferencesReportRotationAndSignRequests()
        {
            var device = await Device.Start();
            var url = Device.Server.BaseUrl.Replace("/api", "/images/cached.png");
            // Before the image is cached, the call returns the URL itself and starts downloading
            // into the Images folder under the documents directory.
            Assert.Equal(url, App.FileHelper.GetPathForDownloadedImageFromUrl(url, new() { "Images" }));
            var cached = Path.Combine(App.DocumentsDirectoryPath, "Images", "cached.png");
            await device.Until(() => File.Exists(cached) && new FileInfo(cached).Length > 0);
            // Once the file exists, the same call returns the local path.
            Assert.Equal(cached, App.FileHelper.GetPathForDownloadedImageFromUrl(url, new() { "Images" }));
            // A URL ending in a slash has no file name to cache under, so the result is null.
            Assert.Null(App.FileHelper.GetPathForDownloadedImageFromUrl(Device.Server.BaseUrl + "/", new() { "Images" }));
            var outputBefore = Device.Output.Length;
            await device.Run(() => App.FileHelper.LoadImageFromUrl(Device.Server.BaseUrl.Replace("/api", "/missing.png"), new Image(), new() { "Images" }));
            await device.Until(() => Device.Server.Requests.Contains("/missing.png"));
            // The delay gives the failed download time to finish. Any unhandled error it raised on
            // the main thread would show in the output checked next.
            await Task.Delay(500);
            Assert.DoesNotContain("Unhandled on the main thread", Device.Output.Substring(outputBefore));

            App.StorageManager.Save("kept", "value");
            App.StorageManager.Save("removed", "value");
            // Saving null removes the key, so after Restart it reads back as null.
            App.StorageManager.Save("removed", null);
            ((Forms.Droid.StorageManager)App.StorageManager).Save("precise", 0.1);
            await Device.Restart();
            Assert.Equal("value", App.StorageManager.StringForKey("kept"));
            Assert.Null(App.StorageManager.StringForKey("removed"));
            // The exact double comparison shows that 0.1 comes back unchanged after a restart.
            Assert.Equal(0.1, ((Forms.Droid.StorageManager)App.StorageManager).DoubleForKey("precise"));

            var orientation = DependencyService.Get<IDeviceOrientation>();
            // Rotations 90 and 270 count as landscape. Rotations 0 and 180 count as portrait.
            Android.Views.Display.CurrentRotation = Android.Views.SurfaceOrientation.Rotation270;
            Assert.Equal(DeviceOrientations.Landscape, orientation.GetOrientation());
            Android.Views.Display.CurrentRotation = Android.Views.SurfaceOrientation.Rotation180;
            Assert.Equal(DeviceOrientations.Portrait, orientation.GetOrientation());

            var buildNumber = Device.Server.BaseUrl + "/AppSettings/BuildNumber/" + AppSettings.AppID;
            // Without the handler the request carries no signature and is refused.
            Assert.Equal(HttpStatusCode.Unauthorized, (await new HttpClient().GetAsync(buildNumber)).StatusCode);
            var signed = await new HttpClient(new CustomDelegatingHandler()).GetAsync(buildNumber);
            Assert.Equal(HttpStatusCode.OK, signed.StatusCode);
            // The handler adds an Authorization header with scheme "tuka" and a parameter that
            // begins with the AppID and a colon.
            Assert.Equal("tuka", signed.RequestMessage.Headers.Authorization.Scheme);
            Assert.StartsWith(AppSettings.AppID + ":", signed.RequestMessage.Headers.Authorization.Parameter);
            var otherSecret = AppSettings.APISecretKey;
            // A request signed with a different key is refused, so the server checks the signature
            // and not just the header's form. The finally restores the key for later tests.
            AppSettings.APISecretKey = "AQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQEBAQE=";
            try { Assert.Equal(HttpStatusCode.Unauthorized, (await new HttpClient(new CustomDelegatingHandler()).GetAsync(buildNumber)).StatusCode); }
            finally { AppSettings.APISecretKey = otherSecret; }
        }

        [Fact]
        public async Task ParserFillsFieldTagsFormatsDatesBlanksUnknownTagsAndInlinesScripts()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var session = await App.Database.GetSessionItemAsync(Guid.Parse("5e550000-0000-0000-0000-000000000002"));
            // EndDateTime is set to text that is not a date, to see how a format applied to it
            // behaves.
            session.EndDateTime = "late";

            var html = await ItemHtmlParser.ParseHtml(
                "<head><!-- ## REPLACE ## --><script src=\"x.js\"></script><!-- ## END REPLACE ## --></head>" +
                "{#Title#}|{#StartDateTime:dddd h:mm tt#}|{#StartDateTime#}|{#EndDateTime:dddd#}|{#NoSuchField#}|{#RoomLocation#}", session);

            // Trace of the fields in order: Title gives Cloud Patterns. StartDateTime with a
            // format gives Tuesday 10:30 AM, and without one gives the stored string as it is. The
            // unreadable EndDateTime stays "late" despite its format. The unknown field becomes
            // empty. RoomLocation gives Room A.
            Assert.EndsWith("</head>Cloud Patterns|Tuesday 10:30 AM|2027-05-04T10:30:00|late||Room A", html);
            // The script tag between the REPLACE markers is swapped for inlined jQuery, Bootstrap
            // and the default list style.
            Assert.DoesNotContain("x.js", html);
            Assert.Contains("jQuery", html);
            Assert.Contains("Bootstrap", html);
            Assert.Contains(".SessionList li", html);
            Assert.Equal("<p>no scripts here</p>", await ItemHtmlParser.UpdateLinks("<p>no scripts here</p>"));
            // Only the complete tag is filled. Under the invariant culture "t" gives 10:30. The
            // stray "#}" before it and the unclosed "{#Title" stay as plain text.
            Assert.Equal("a #} b 10:30 {#Title", await ItemHtmlParser.ParseHtml("a #} b {#StartDateTime:t#} {#Title", session));

            var summit = await App.Database.GetEventAsync(SummitId);
            // Once the event has its own ItemDetailsCSS, that style goes between the markers in
            // place of the default one.
            summit.ItemDetailsCSS = ".own-style {}";
            await App.Database.SaveEventAsync(summit);
            var own = await ItemHtmlParser.UpdateLinks("<!-- ## REPLACE ## --><!-- ## END REPLACE ## -->");
            Assert.Contains("<style>.own-style {}</style>", own);
            Assert.DoesNotContain(".SessionList li", own);
        }

        [Fact]
        public async Task ParserBuildsSpeakerSessionAndAttachmentListsFromActiveRows()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var parser = new ItemHtmlParser();

            var panel = await parser.GetSessionItemHtmlAsync(await App.Database.GetSessionItemAsync(Guid.Parse("5e550000-0000-0000-0000-000000000002")));
            var grace = panel.IndexOf("linkback://speaker/5be00000-0000-0000-0000-000000000002");
            var alan = panel.IndexOf("linkback://speaker/5be00000-0000-0000-0000-000000000003");
            // Speakers appear in the order their links are stored, so Grace's link must come
            // before Alan's.
            Assert.True(grace > 0 && alan > grace, "speakers in link order");

            var keynote = await parser.GetSessionItemHtmlAsync(await App.Database.GetSessionItemAsync(Guid.Parse("5e550000-0000-0000-0000-000000000001")));
            // Active attachments render as links. Withdrawn Notes, which is expected to be
            // inactive, is left out.
            Assert.Contains(">Keynote Slides</a>", keynote);
            Assert.DoesNotContain("Withdrawn Notes", keynote);

            // A speaker's page lists the sessions that speaker is linked to.
            var ada = await parser.GetSpeakerHtmlAsync(await App.Database.GetSpeakerItemAsync(Guid.Parse("5be00000-0000-0000-0000-000000000001")));
            Assert.Contains("Opening Keynote", ada);
            Assert.Contains("Closing Panel", ada);
        }

        [Fact]
        public async Task SyncSendsTheHighestStampNextDeletesInactiveRowsAndFetchesDescriptionsOnce()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var list = await device.OpenSectionList<SpeakersPage>("Speakers", "SpeakersListView");
            await device.Select<SpeakerItem>(list, s => s.DisplayName == "Grace Hopper");
            await device.Until(() => device.Top is ItemDetailsPage);
            await device.Run(() => device.Top.Navigation.PopAsync());
            await device.Select<SpeakerItem>(list, s => s.DisplayName == "Grace Hopper");
            await device.Until(() => device.Top is ItemDetailsPage);
            // Grace is opened twice but her details are fetched once. After the first fetch the
            // description is read from storage.
            Assert.Single(Device.Server.Requests, r => r == "/api/Speakers/5be00000-0000-0000-0000-000000000002");

            var before = await device.OpenSection<AttendeesPage>("Attendees");
            await device.Until(() => device.Rows(before.FindByName<ListView>("AttendeesListView")).Length == 7);
            // Dana is marked inactive with a later LastUpdate on the server, so the next sync
            // after the stored stamp returns her.
            var dana = Device.Server.Data["Attendees"].AsArray().First(a => (string)a["DisplayName"] == "Dana Fox");
            dana["isActive"] = 0;
            dana["LastUpdate"] = "2027-02-01T00:00:00";
            try
            {
                // Leaving for Speakers and coming back makes the Attendees page load and sync
                // again.
                await device.OpenSection<SpeakersPage>("Speakers");
                var attendees = await device.OpenSection<AttendeesPage>("Attendees");
                await device.Until(() => device.Rows(attendees.FindByName<ListView>("AttendeesListView")).Length == 5);
                Assert.DoesNotContain("  Dana Fox", device.Rows(attendees.FindByName<ListView>("AttendeesListView")));
                // The inactive row is deleted from the database, not just hidden.
                Assert.Null(await App.Database.GetAttendeeItemAsync(Guid.Parse((string)dana["Id"])));
            }
            finally
            {
                // Puts back Dana's server values, because Server.Data is shared by later tests.
                dana["isActive"] = 1;
                dana["LastUpdate"] = "2027-01-10T10:00:00";
            }

            // The first sync of a section sends 0. Later syncs send the highest stamp stored for
            // it.
            Assert.Contains("/api/SimpleSpeakers/5ec00000-0000-0000-0000-000000000003/0", Device.Server.Requests);
            Assert.Contains("/api/SimpleSpeakers/5ec00000-0000-0000-0000-000000000003/2027-01-12T08:30:00", Device.Server.Requests);
            Assert.Contains("/api/Attendees/5ec00000-0000-0000-0000-000000000002/2027-01-10T10:00:00", Device.Server.Requests);
        }

        [Fact]
        public async Task DayFilterMapAreasAndLinkbacksThatLeadNowhere()
        {
            var device = await Device.AtTheMenuOf("Northwind Tech Summit 2027");
            var section = Guid.Parse(SessionsSection);

            // The day filter matches the invariant day label "Tuesday May 4, 2027". An ISO date
            // finds nothing.
            Assert.Equal(3, (await App.Database.GetSessionsForDayInSectionAsync(section, "Tuesday May 4, 2027")).Count);
            Assert.Empty(await App.Database.GetSessionsForDayInSectionAsync(section, "2027-05-04"));

            var areas = await App.Database.GetMapAreasForMapIdAsync(Guid.Parse("3a900000-0000-0000-0000-000000000001"));
            // The names are sorted in the test, so only the set of areas is checked and not their
            // stored order.
            Assert.Equal(new[] { "B1", "B2", "Main Hall", "Room A", "Room B" }, areas.Select(a => a.Name).OrderBy(n => n));

            var digest = await device.Run(() => device.Top);
            var webView = await device.Run(() => digest.FindByName<WebView>("DigestWebView"));
            await device.Follow(webView, "linkback://poll/5e550000-0000-0000-0000-000000000001");
            await device.Follow(webView, "linkback://session");
            // The delay gives any navigation time to happen. Afterwards the digest must still be
            // on top and no browser must have been opened for either linkback.
            await Task.Delay(300);
            Assert.Same(digest, await device.Run(() => device.Top));
            Assert.DoesNotContain("Browser opens linkback", Device.Output);
        }
    }
}
