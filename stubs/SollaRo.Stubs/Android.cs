// Stand-in for the parts of Android that the app's Android head calls: activities, the main
// looper (the UI thread), the display, the window manager, and shared preferences. Shared
// preferences are kept as JSON in a file in the personal folder, so they last across starts.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Android.Runtime
{
    public static class Extensions
    {
        /// <summary>
        /// Only a plain .NET cast, so the object must already be a T here (it throws
        /// InvalidCastException otherwise), where Xamarin.Android's JavaCast checks the Java type
        /// and can wrap an object whose .NET class does not implement T.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => (T)(object)instance;
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    /// <summary>
    /// The UI thread: runs what is posted to it one item at a time, and is the synchronization
    /// context of what runs there, so awaits come back to it.
    /// </summary>
    public class Looper : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        public Thread Thread { get; }
        public static Looper MainLooper { get; private set; }

        Looper()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        /// <summary>Starts a new main looper; the one before it stops, as when a process ends.</summary>
        public static Looper Prepare()
        {
            // Unlike Android's Looper.Prepare, which returns nothing and throws when the calling
            // thread already has a looper, this one starts a new thread, stops the previous main
            // looper and returns the new one.
            MainLooper?.Quit();
            return MainLooper = new Looper();
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var action in queue.GetConsumingEnumerable())
            {
                // The exception is only written out and the loop goes on, where on Android an
                // unhandled exception on the main thread ends the process.
                try { action(); }
                catch (System.Exception ex) { Console.Error.WriteLine("Unhandled on the main thread: " + ex); }
            }
        }

        public void Quit() => queue.CompleteAdding();

        public override void Post(SendOrPostCallback d, object state)
        {
            if (!queue.IsAddingCompleted)
                queue.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state) => Run(() => d(state)).Wait();

        public Task<T> Run<T>(Func<T> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(_ =>
            {
                try { done.SetResult(func()); }
                catch (System.Exception ex) { done.SetException(ex); }
            }, null);
            return done.Task;
        }

        public Task Run(Action action) => Run(() => { action(); return true; });
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 1920;
        /// <summary>
        /// Fixed at 1080 by 1920 pixels and density 3 here, where Android reports the device's own
        /// display.
        /// </summary>
        public float Density { get; set; } = 3f;
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
    }
}

namespace Android.Views
{
    public enum SurfaceOrientation
    {
        Rotation0,
        Rotation90,
        Rotation180,
        Rotation270
    }

    public class Display
    {
        /// <summary>How the device is turned; a user turning it sets this.</summary>
        public static SurfaceOrientation CurrentRotation { get; set; }
        public SurfaceOrientation Rotation => CurrentRotation;
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string WindowService = "window";

        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        /// <summary>
        /// Only the window service is known here; any other name gives null, unlike Android.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name == WindowService ? new Android.Views.WindowManager() : null;
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
        void Apply();
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        /// <summary>
        /// The context is ignored: every caller shares one JSON file in the personal folder, not
        /// Android's per-package XML file.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => new FilePreferences();

        /// <summary>
        /// Read from and written to the file in the personal folder at each call, so the folder
        /// of the process that asks is the one used.
        /// </summary>
        class FilePreferences : ISharedPreferences, ISharedPreferencesEditor
        {
            static readonly object fileLock = new object();
            readonly Dictionary<string, string> edits = new Dictionary<string, string>();

            static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "shared_prefs.json");

            static Dictionary<string, string> Load()
            {
                lock (fileLock)
                    return File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : new Dictionary<string, string>();
            }

            /// <summary>
            /// Values are stored as strings, so reading a key with another type's getter parses it
            /// or throws FormatException, where Android throws ClassCastException.
            /// </summary>
            static T Get<T>(string key, T defValue, Func<string, T> parse) => Load().TryGetValue(key, out var value) ? parse(value) : defValue;

            public bool GetBoolean(string key, bool defValue) => Get(key, defValue, bool.Parse);
            public int GetInt(string key, int defValue) => Get(key, defValue, int.Parse);
            public long GetLong(string key, long defValue) => Get(key, defValue, long.Parse);
            public string GetString(string key, string defValue) => Get(key, defValue, v => v);

            public ISharedPreferencesEditor Edit() => new FilePreferences();

            ISharedPreferencesEditor Put(string key, string value)
            {
                edits[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value.ToString());
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value.ToString());
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value.ToString());
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public void Apply()
            {
                // The file is written before Apply returns, where Android writes it asynchronously
                // after updating memory.
                lock (fileLock)
                {
                    var values = Load();
                    foreach (var edit in edits)
                    {
                        // A null string removes the key, as on Android.
                        if (edit.Value == null)
                            values.Remove(edit.Key);
                        else
                            values[edit.Key] = edit.Value;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
                }
            }
        }
    }
}

namespace Android.App
{
    using Android.Content;

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public static class Application
    {
        public static Context Context { get; internal set; } = new Context();
    }

    public class Activity : Context
    {
        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // The activity itself becomes Application.Context here, where Android keeps a separate
            // application context.
            Application.Context = this;
        }

        /// <summary>Creates the activity on the main looper, as Android does when it is started.</summary>
        public static Task<Activity> Start(Type activityType) => Android.OS.Looper.MainLooper.Run(() =>
        {
            // Needs a parameterless constructor; OnCreate gets a null bundle, and OnStart and
            // OnResume never follow, unlike Android.
            var activity = (Activity)Activator.CreateInstance(activityType);
            activity.OnCreate(null);
            return activity;
        });
    }
}
