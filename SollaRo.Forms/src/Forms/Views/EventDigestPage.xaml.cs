/*
 * Shows an event's digest as HTML in a web view and turns taps on special linkback URLs into app
 * navigation. The constructor starts loading at once. It reads the current event id from storage
 * and fetches that event, then uses the event's stored digest HTML or fills an embedded default
 * template. The Navigating handler cancels navigation, on Android always and elsewhere once the
 * first load has finished. It then routes each URL by its first segment: linkback URLs open a
 * detail page, a section page or a web page, and other cancelled absolute URLs go to the system
 * browser.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SollaRo.Forms.Models;
using System.IO;
using System.Reflection;

namespace SollaRo.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventDigestPage : ContentPage
	{
		/// <summary>
		/// Set once the event loads and sent along with each external URL tap.
		/// </summary>
		private Guid currentEventId = new Guid();
		/// <summary>
		/// Stays false until the first Navigated event. Off Android it lets the initial HTML load
		/// through and blocks every navigation after it.
		/// </summary>
		private bool isloaded = false;
		public EventDigestPage()
		{
			InitializeComponent();
			DisplayContent();
		}

		private async void DisplayContent()
		{
			// The handlers are attached before Source is set, so the first load already raises
			// them.
			DigestWebView.Navigated += DigestWebView_Navigated;
			DigestWebView.Navigating += DigestWebView_Navigating;
			var source = new HtmlWebViewSource();
			string eventid = App.StorageManager.StringForKey(AppConstants.kCurrentEventId);
			// Guid.Parse throws if the stored id is missing or malformed.
			var eventItem = await App.Database.GetEventAsync(Guid.Parse(eventid));
			currentEventId = eventItem.Id;
			if (!string.IsNullOrEmpty(eventItem.EventDigestHTML))
			{
				source.Html = await ItemHtmlParser.UpdateLinks(eventItem.EventDigestHTML);

			}
			else
			{
				var assembly = typeof(EventDigestPage).GetTypeInfo().Assembly;
				Stream stream = assembly.GetManifestResourceStream("SollaRo.Forms.HtmlTemplates.DefaultEventDigest.html");
				string text = "";
				using (var reader = new System.IO.StreamReader(stream))
				{
					text = reader.ReadToEnd();
				}
				// Without stored digest HTML, the embedded default template is filled from the
				// current event.
				source.Html = await ItemHtmlParser.ParseHtml(text, eventItem);
			}
			DigestWebView.Source = source;
		}

		void DigestWebView_Navigated(object sender, WebNavigatedEventArgs e)
		{
			if (!isloaded)
			{
				isloaded = true;
			}

		}
		private async void DigestWebView_Navigating(object sender, WebNavigatingEventArgs e)
		{
			if (Device.RuntimePlatform == Device.Android) { e.Cancel = true; }
			else { e.Cancel = isloaded; }
			var urls = e.Url.Split('/');

			if (urls != null && urls.Count() > 0)
			{
				if (urls[0].ToUpper().Equals("LINKBACK:"))
				{
					// Linkback URLs with fewer than four segments are ignored.
					if (urls.Count() >= 4)
					{
						var type = urls[2].ToLower();
						Guid linkId = Guid.Empty;
						var newHtmlString = string.Empty;
						// An id that is not a Guid leaves the tap doing nothing.
						if (Guid.TryParse(urls[3], out linkId))
						{
							var parser = new ItemHtmlParser();
							switch (type)
							{
								case "session":
									var sesitem = await App.Database.GetSessionItemAsync(linkId);
									AnalyticsTracker.TrackSelectedItem(sesitem);
									newHtmlString = await parser.GetSessionItemHtmlAsync(sesitem);
									break;
								case "speaker":
									var spkitem = await App.Database.GetSpeakerItemAsync(linkId);
									AnalyticsTracker.TrackSelectedItem(spkitem);
									newHtmlString = await parser.GetSpeakerHtmlAsync(spkitem);
									break;
								case "exhibitor":
									var exitem = await App.Database.GetExhibitorItemAsync(linkId);
									AnalyticsTracker.TrackSelectedItem(exitem);
									newHtmlString = await parser.GetExhibitorHtmlAsync(exitem);
									break;
								case "contentlistitem":
									var cntitem = await App.Database.GetContentListItemAsync(linkId);
									AnalyticsTracker.TrackSelectedItem(cntitem);
									// When the item has a destination URL, it opens in an in-app
									// web page. newHtmlString then stays empty, so no detail page
									// is pushed.
									if (string.IsNullOrEmpty(cntitem.DestinationURL)) { newHtmlString = await parser.GetContentListItemHtmlAsync(cntitem); }
									else { await Navigation.PushAsync(new WebViewPage(cntitem.DestinationURL)); }
									break;
								case "attendee":
									var attitem = await App.Database.GetAttendeeItemAsync(linkId);
									AnalyticsTracker.TrackSelectedItem(attitem);
									newHtmlString = await parser.GetAttendeeItemHtmlAsync(attitem);
									break;
								case "section":
									// Sections open their own list page and return early, which
									// skips the HTML detail page below.
									var sec = await App.Database.GetSectionById(linkId);
									AnalyticsTracker.TrackSelectedItem(sec);
									if (sec != null) 
									{
										this.SectionItemSelected(sec); 
									}
									return; //this is not a html page
							}
							// An unknown type, or a parser that returns empty HTML, leaves the
							// string empty, so nothing opens.
							if (!string.IsNullOrEmpty(newHtmlString)) await Navigation.PushAsync(new ItemDetailsPage(newHtmlString));
						}
					}
				}
                else if (e.Cancel && Uri.TryCreate(e.Url, UriKind.Absolute, out var uri))
				{
					// Any other cancelled URL with an absolute address is handed to the system
					// browser; the first page load, which is let through, stays here.
					Device.OpenUri(uri);
					AnalyticsTracker.TrackSelectedURL(currentEventId, e.Url);
				}
			}
		}

		/// <summary>
		/// Maps a section's type to the list page for that section and pushes it, passing the
		/// section id. The type is matched case-insensitively, and an unknown type leaves page
		/// null, so nothing is pushed.
		/// </summary>
		async void SectionItemSelected (SectionItem item)
		{
			ContentPage page = null;
			// Matching is case-insensitive. Unknown section types leave page null and navigate
			// nowhere.
			switch (item.SectionType.ToUpper())
			{
				case "ATTENDEES":
				        page = new AttendeesPage(item.Id);
						break;
				case "SPEAKERS":
						page = new SpeakersPage(item.Id);
						break;
				case "SCHEDULE":
						page = new ScheduleDaysListPage(item.Id);
						break;
				case "EXHIBITORS":
					    page = new ExhibitorsPage(item.Id);
						break;
				case "CONTENTLIST":
						page = new ContentListPage(item.Id);
						break;
				case "MAPS":
						page = new MapsListPage(item.Id);
						break;
			}
			if (page != null) 
			{
				await Navigation.PushAsync(page);
			}

		}



	}
}
