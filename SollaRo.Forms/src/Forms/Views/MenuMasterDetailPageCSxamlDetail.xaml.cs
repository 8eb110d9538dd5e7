/*
 * Content page code-behind; its compiled XAML builds the page's controls when the constructor
 * calls InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SollaRo.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuMasterDetailPageCSxamlDetail : ContentPage
    {
        public MenuMasterDetailPageCSxamlDetail()
        {
            InitializeComponent();
        }
    }
}
