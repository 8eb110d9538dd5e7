/*
 * A page whose web view loads the URL passed to its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SollaRo.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class WebViewPage : ContentPage
	{
		public WebViewPage(string url)
		{
			InitializeComponent();

			// EventWebView exists only after InitializeComponent builds the XAML, so the source is
			// set afterwards.
			EventWebView.Source = new UrlWebViewSource {
				Url = url
			};
		}
	}
}
