// Plays the Android launcher, which can't be had here: points the app at the events service,
// starts the activity marked MainLauncher on a new main looper, waits for the first page to load
// and reads the screen as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace SollaRo.Launcher
{
    public static class DeviceLauncher
    {
        /// <summary>The installed app's assembly, as its package names it.</summary>
        public const string AppAssembly = "SollaRo.Forms.Droid";

        /// <summary>Alerts shown and not yet answered.</summary>
        public static List<AlertArguments> OpenAlerts { get; } = new List<AlertArguments>();

        public static async Task<Activity> Launch(string apiBaseUrl)
        {
            AppSettings.API_BASE_URL = apiBaseUrl;
            // The app's personal folder is there from its install on.
            System.IO.Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            var looper = Looper.Prepare();
            var activityType = Assembly.Load(AppAssembly).GetTypes()
                .First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            await looper.Run(() =>
            {
                OpenAlerts.Clear();
                MessagingCenter.Unsubscribe<Page, AlertArguments>(typeof(DeviceLauncher), Page.AlertSignalName);
                MessagingCenter.Subscribe<Page, AlertArguments>(typeof(DeviceLauncher), Page.AlertSignalName, (page, alert) =>
                {
                    OpenAlerts.Add(alert);
                    alert.Result.Task.ContinueWith(_ => looper.Post(__ => OpenAlerts.Remove(alert), null));
                });
            });
            return await Activity.Start(activityType);
        }

        /// <summary>The screen as text, with the alerts on it.</summary>
        public static Task<string> Screen() => Looper.MainLooper.Run(ScreenText);

        /// <summary>The same, read on the main looper.</summary>
        public static string ScreenText() => Platform.ScreenText() + string.Concat(OpenAlerts.Select(a =>
                "<< " + a.Title + ": " + a.Message + " [" + string.Join("] [", new[] { a.Accept, a.Cancel }.Where(b => b != null)) + "] >>" + Environment.NewLine));

        /// <summary>Waits until the screen has stayed the same for a second with nothing loading.</summary>
        public static async Task<string> WaitForLoad(int timeoutSeconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            string last = null;
            var steady = 0;
            while (DateTime.UtcNow < deadline && steady < 5)
            {
                await Task.Delay(200);
                var screen = await Screen();
                steady = screen == last && !screen.Contains("...)") ? steady + 1 : 0;
                last = screen;
            }
            return last;
        }
    }
}
