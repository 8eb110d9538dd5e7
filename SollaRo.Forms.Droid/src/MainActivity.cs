/*
 * Android launcher activity: it initialises Xamarin.Forms and Acr.UserDialogs with itself, stores
 * the screen size on App, then loads the shared App.
 */
using Acr.UserDialogs;
using Android.App;
using Android.OS;

namespace SollaRo.Forms.Droid
{
    [Activity(Label = "SollaRo", MainLauncher = true)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            UserDialogs.Init(this);

            // The shared pages lay out in device-independent units.
            var metrics = Resources.DisplayMetrics;
            // Dividing pixels by density gives units, e.g. 1080 pixels at density 3 is 360; both
            // sizes are set before new App() is created and loaded.
            App.ScreenWidth = metrics.WidthPixels / metrics.Density;
            App.ScreenHeight = metrics.HeightPixels / metrics.Density;

            LoadApplication(new App());
        }
    }
}
