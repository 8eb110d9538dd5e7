/*
 * Tabbed page whose tabs are declared in its XAML, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SollaRo.Forms.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleTabbedPage : TabbedPage {
        public ScheduleTabbedPage() {
            InitializeComponent();
        }
    }
}
