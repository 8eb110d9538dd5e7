using Xamarin.Forms;

namespace SollaRo.Forms.Views
{
    /// <summary>
    /// Holds the map; the platform's renderer creates MapLayout and makes it the Content.
    /// </summary>
    public class AndroidMapLayout : ContentView
    {
        public bool isActive { get; set; }
        public AbsoluteLayout MapLayout { get; set; }
    }
}
