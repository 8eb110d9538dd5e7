/*
 * Single-content page whose layout is declared in XAML and built by its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SollaRo.Forms.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionsPage : ContentPage {
        public SessionsPage() {
            InitializeComponent();
        }
    }
}
