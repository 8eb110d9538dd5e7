/*
 * Registered as the Xamarin.Forms dependency for IDeviceOrientation, this class reports whether
 * the Android screen is in portrait or landscape. Each call reads the current rotation of the
 * default display from the window manager.
 */
using SollaRo.Forms.Models;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms;
using SollaRo.Forms.Droid;
using Android.App;

[assembly: Dependency(typeof(DeviceOrientation))]

namespace SollaRo.Forms.Droid
{
    public class DeviceOrientation : IDeviceOrientation
    {
        public DeviceOrientation()
        {
        }

        public static void Init()
        {
        }

        #region IDeviceOrientation implementation

        public DeviceOrientations GetOrientation()
        {
            var windowManager = Android.App.Application.Context.GetSystemService(Android.Content.Context.WindowService).JavaCast<IWindowManager>();
            var rotation = windowManager.DefaultDisplay.Rotation;

            // Only rotation decides the result. A quarter turn either way counts as landscape, and
            // 0 or 180 degrees, including upside down, counts as portrait.
            if (rotation == SurfaceOrientation.Rotation90 || rotation == SurfaceOrientation.Rotation270)
            {
                return DeviceOrientations.Landscape;
            }
            else
            {
                return DeviceOrientations.Portrait;
            }
        }

        #endregion
    }
}
