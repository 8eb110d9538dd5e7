using Android.App;
using Android.Content;
using Android.Preferences;
using SollaRo.Forms.Droid;
using SollaRo.Forms.Models;

[assembly: Xamarin.Forms.Dependency(typeof(StorageManager))]
namespace SollaRo.Forms.Droid
{
    public class StorageManager : IStorageManager
    {
        /// <summary>
        /// Null until Init runs; every other member assumes Init was called first.
        /// </summary>
        private ISharedPreferences prefs;

        public bool BoolForKey(string key)
        {
            return prefs.GetBoolean(key, false);
        }

        public double DoubleForKey(string key)
        {
            // Stored as a float, so doubles lose precision, e.g. 0.1 comes back as about
            // 0.100000001.
            return prefs.GetFloat(key, 0.0f);
        }

        public void Init()
        {
            // Repeated Init calls reuse the first preferences object.
            if (prefs == null)
            {
                prefs = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            }
        }

        public int IntForKey(string key)
        {
            return prefs.GetInt(key, 0);
        }

        public void Save(string key, double value)
        {
            // Apply writes asynchronously; a read right after sees the new value in memory, but a
            // crash before the write can lose it.
            prefs.Edit().PutFloat(key, (float)value).Apply();
        }

        public void Save(string key, bool value)
        {
            prefs.Edit().PutBoolean(key, value).Apply();
        }

        public void Save(string key, int value)
        {
            prefs.Edit().PutInt(key, value).Apply();
        }

        public void Save(string key, string value)
        {
            prefs.Edit().PutString(key, value).Apply();
        }

        public string StringForKey(string key)
        {
            // Returns null for a missing key, unlike the numeric getters which return zero or
            // false.
            return prefs.GetString(key, null);
        }
    }
}
