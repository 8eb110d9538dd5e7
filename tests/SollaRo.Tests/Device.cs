using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.OS;
using SollaRo.EventsService;
using SollaRo.Launcher;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SollaRo.Tests
{
    /// <summary>
    /// A device with the app installed, started afresh for each test against one replacement
    /// events service on loopback; what a user sees and does is done on its main looper.
    /// </summary>
    public class Device
    {
        public static readonly EventsServer Server = new EventsServer();
        static readonly StringWriter console = new StringWriter();

        static Device()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            Console.SetOut(TextWriter.Synchronized(console));
            Console.SetError(Console.Out);
        }

        /// <summary>A new process of the app, with an empty personal folder, at its first page.</summary>
        public static async Task<Device> Start(Action beforeLaunch = null)
        {
            Environment.SetEnvironmentVariable("HOME", Directory.CreateTempSubdirectory("sollaro-").FullName);
            Plugin.Connectivity.Connectivity.AirplaneMode = false;
            Android.Views.Display.CurrentRotation = Android.Views.SurfaceOrientation.Rotation0;
            beforeLaunch?.Invoke();
            var device = await Restart();
            await device.Until(() => Platform.TopPage is Forms.Views.EventSelectionPage page && Platform.Rows(page.FindByName<ListView>("EventsListView")).Any());
            return device;
        }

        /// <summary>A fresh device where the event named has been downloaded, at its menu.</summary>
        public static async Task<Device> AtTheMenuOf(string eventName)
        {
            var device = await Start();
            await device.OpenEvent(eventName);
            return device;
        }

        /// <summary>A new process of the app on the same device, its personal folder kept.</summary>
        public static async Task<Device> Restart()
        {
            foreach (var field in typeof(SollaRo.Forms.App).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                field.SetValue(null, null);
            await DeviceLauncher.Launch(Server.BaseUrl);
            var device = new Device();
            await device.Until(() => Platform.TopPage != null);
            return device;
        }

        public static string Output => console.ToString();

        public Task<T> Run<T>(Func<T> func) => Looper.MainLooper.Run(func);

        public Task Run(Action action) => Looper.MainLooper.Run(action);

        /// <summary>Waits until the condition, read on the main looper, holds.</summary>
        public async Task Until(Func<bool> condition, int seconds = 15)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!await Run(condition))
            {
                Assert.True(DateTime.UtcNow < deadline, "Timed out; the screen:\n" + await DeviceLauncher.Screen());
                await Task.Delay(50);
            }
        }

        public Task<string> Screen() => DeviceLauncher.Screen();

        public async Task ScreenShows(string text) => await Until(() => DeviceLauncher.ScreenText().Contains(text));

        public Page Top => Platform.TopPage;

        /// <summary>Answers the alert with this title once it is shown.</summary>
        public async Task Answer(string title, bool accept)
        {
            await Until(() => DeviceLauncher.OpenAlerts.Any(a => a.Title == title));
            await Run(() => DeviceLauncher.OpenAlerts.First(a => a.Title == title).SetResult(accept));
        }

        public Task<T> Find<T>(string name) where T : Element => Run(() => Top.FindByName<T>(name));

        /// <summary>Taps the list's row whose bound item fits.</summary>
        public Task Select<TItem>(ListView list, Func<TItem, bool> fits) => Run(() =>
        {
            var items = list.IsGroupingEnabled ? list.ItemsSource.Cast<System.Collections.IEnumerable>().SelectMany(g => g.Cast<object>()) : list.ItemsSource.Cast<object>();
            list.SelectedItem = items.OfType<TItem>().First(fits);
        });

        /// <summary>Downloads the event named and waits for its menu.</summary>
        public async Task SelectEvent(string name)
        {
            await Until(() => Top.FindByName<ListView>("EventsListView")?.ItemsSource?.Cast<Forms.ViewModels.EventModel>().Any(e => e.EventName == name) == true);
            await Select<Forms.ViewModels.EventModel>(await Find<ListView>("EventsListView"), e => e.EventName == name);
        }

        public async Task OpenEvent(string name)
        {
            await SelectEvent(name);
            await Answer("Download Event", true);
            await Until(() => Top is ContentPage && Application.Current.MainPage is NavigationPage nav && nav.RootPage is MasterDetailPage, 30);
        }

        /// <summary>Taps the view as a user's finger would.</summary>
        public Task Tap(View view) => Run(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));

        /// <summary>Follows a link in the web view's page.</summary>
        public Task Follow(WebView webView, string url) => Run(() =>
            webView.SendNavigating(new WebNavigatingEventArgs(WebNavigationEvent.NewPage, webView.Source, url)));

        /// <summary>Picks the menu entry and waits for its page.</summary>
        public async Task<T> OpenSection<T>(string title) where T : Page
        {
            var menuList = ((Forms.Views.MenuMasterDetailPageCSxamlMaster)Menu.Master).ListView;
            await Until(() => menuList.ItemsSource != null);
            await Select<Forms.Views.MenuMasterDetailPageCSxamlMenuItem>(menuList, m => m.Title == title);
            await Until(() => Top is T);
            return (T)await Run(() => Top);
        }

        /// <summary>The list's rows as the screen shows them, read on the main looper or from outside it.</summary>
        /// <summary>Picks the menu entry and waits for the rows of the list named on its page.</summary>
        public async Task<ListView> OpenSectionList<T>(string title, string listName) where T : Page
        {
            var page = await OpenSection<T>(title);
            var list = await Run(() => page.FindByName<ListView>(listName));
            await Until(() => Rows(list).Length > 0);
            return list;
        }

        public string[] Rows(ListView list) => System.Threading.Thread.CurrentThread == Looper.MainLooper.Thread
            ? Platform.Rows(list).ToArray() : Run(() => Platform.Rows(list).ToArray()).Result;

        public MasterDetailPage Menu => (MasterDetailPage)((NavigationPage)Application.Current.MainPage).RootPage;
    }
}
