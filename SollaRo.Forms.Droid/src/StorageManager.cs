/*
 * Registered for IStorageManager on Android, this class keeps key-value pairs in the app's default
 * shared preferences. Init must run before any read or save, because prefs stays null until then.
 * Each save applies at once in memory and writes to disk in the background.
 */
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
        private ISharedPreferences prefs;

        /// <summary>
        /// A missing key reads as false. IntForKey gives 0 and StringForKey gives null in the same
        /// case.
        /// </summary>
        public bool BoolForKey(string key)
        {
            return prefs.GetBoolean(key, false);
        }

        /// <summary>
        /// A missing key gives 0 bits, which is 0.0.
        /// </summary>
        public double DoubleForKey(string key)
        {
            // Stored as the double's 64 bits, so the value comes back exactly.
            return System.BitConverter.Int64BitsToDouble(prefs.GetLong(key, 0));
        }

        public void Init()
        {
            // The null check lets repeated Init calls keep the first preferences object.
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
            // For example, 1.5 is stored as the long 0x3FF8000000000000, which DoubleForKey turns
            // back into exactly 1.5.
            prefs.Edit().PutLong(key, System.BitConverter.DoubleToInt64Bits(value)).Apply();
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
            return prefs.GetString(key, null);
        }
    }
}
