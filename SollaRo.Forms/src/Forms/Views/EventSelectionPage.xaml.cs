/*
 * A page for picking an event, either from a list the view model fills or from a horizontal strip
 * of saved events, which then prepares the chosen event and moves on to the splash page. Each time
 * the page appears it refreshes the list, checks for a newer build and rebuilds the strip. If a
 * current event id is stored, it opens that event instead of building the strip. The panels list
 * is shared by the strip builder, the Edit button and the delete action. List taps, tile taps and
 * the stored id all end in EventSelected, which validates the event, stores its id, downloads its
 * splash screens and navigates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaRo.Forms.Models;
using SollaRo.Forms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SollaRo.Forms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EventSelectionPage : ContentPage
	{
		/// <summary>
		/// Edit panels of the strip now shown; PopulateSavedEvents clears and refills it, and
		/// TogglePanels reads it.
		/// </summary>
		List<EditPanel> panels;
		/// <summary>
		/// The label's text as loaded from XAML, kept so it can be restored after the offline
		/// message replaces it.
		/// </summary>
		string NoResultsText { get; set; }

		public EventSelectionPage()
		{
			InitializeComponent();
			panels = new List<EditPanel>();
			// Must run before the connectivity check below, which may overwrite the label text.
			NoResultsText = NoResultsLabel.Text;
			NavigationPage.SetHasNavigationBar(this, false);
			var vm = new EventSelectionPageViewModel(this);
			vm.SetPlaceholderTextView(NoResultsLabel);
			BindingContext = vm;

			// The button text doubles as the mode flag: "Edit" means panels are hidden. Each tap
			// flips the text and fades the panels the matching way.
			ButtonEditSavedEvents.Command = new Command(() =>
			{
				if (ButtonEditSavedEvents.Text.Equals("Edit"))
				{
					ButtonEditSavedEvents.Text = "Done";
					TogglePanels(true);
				}
				else
				{
					ButtonEditSavedEvents.Text = "Edit";
					TogglePanels(false);
				}
			});

            //if there is no connection, display a message so user does not thing the app is broken
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                NoResultsLabel.Text = "Cannot connect to internet. Please ensure you have an active network connection and try again.";
                NoResultsLabel.IsVisible = true;
            }
            else
            {
                NoResultsLabel.Text = NoResultsText;
                NoResultsLabel.IsVisible = false;
            }
			
			EventsListView.ItemSelected += EventsListView_ItemSelected;
		}

		/// <summary>
		/// Not awaited by its caller, so the list fills in the background while OnAppearing
		/// continues.
		/// </summary>
		async void PopulateEventList()
		{
			await (BindingContext as EventSelectionPageViewModel).PopulateList();
		}

		/// <summary>
		/// Panels fade one after another, each awaited for 250 ms, so four panels take about one
		/// second in total.
		/// </summary>
		async void TogglePanels(bool showPanels)
		{
			
			// A copy is walked, since a rebuild of the strip may replace the panels mid-fade.
			foreach (var p in panels.ToList())
			{
				if (showPanels)
				{
					p.IsVisible = true;
					await p.FadeTo(1, 250);
				}
				else
				{
					await p.FadeTo(0, 250);
					p.IsVisible = false;
				}
			}

		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// These two calls are not awaited, so they run alongside the strip rebuild below.
			PopulateEventList();
			CheckForUpdate();
			ScrollviewContent.Children.Clear();
			PopulateSavedEvents();
		}

		async void CheckForUpdate()
		{
			var apiHelper = new SelrorioApiHelper();
            var buildNumber = await apiHelper.GetLatestBuildNumber();
			// Prompts only when the server build is strictly greater; an equal build number shows
			// nothing.
			if (buildNumber > AppSettings.AppBuildNumber)
			{
				var update = await DisplayAlert("Update Available", "There is a new version available. Please update your app.", "Ok", "Not Now");
				if (update)
				{
					var storeUrl = "";
					// On any other platform storeUrl stays empty and no link is opened.
					switch (Device.RuntimePlatform)
					{
						case Device.iOS:
							storeUrl = AppSettings.URL_IOS_STORE;
							break;
						case Device.Android:
							storeUrl = AppSettings.URL_ANDROID_STORE;
							break;
					}

					if (!string.IsNullOrEmpty(storeUrl))
					{
						Device.OpenUri(new Uri(storeUrl));
					}
				}
			}
		}

		async void PopulateSavedEvents()
		{
			ScrollviewContent.Children.Clear();
			panels.Clear();
			var currentEventId = App.StorageManager.StringForKey(AppConstants.kCurrentEventId);
			// A stored id skips the strip entirely. If the id does not parse or no event matches,
			// the strip stays empty.
			if (!string.IsNullOrEmpty(currentEventId))
			{
				Guid parsedId;
				if (Guid.TryParse(currentEventId, out parsedId))
				{
					var ev = await App.Database.GetEventAsync(parsedId);
					if (ev != null)
					{
						EventSelected(ev);
					}
				}
			}
			else
			{
				var savedEvents = await App.Database.GetEventsAsync();
				LabelSavedEventsCount.Text = "Saved Events (" + savedEvents.Count + ")";
				if (savedEvents == null || savedEvents.Count == 0)
				{
					ScrollviewPlaceholder.IsVisible = true;
					return;
				}
				// Fixed tile size shared by the panel and the tile grid so the overlay covers the
				// whole tile.
				int panelWidth = 275;
				int panelHeight = 150;
				foreach (var ev in savedEvents)
				{
					var panel = EditPanel.CreatePanel(ev, panelWidth, panelHeight, new Command(() => {

					}), new Command(() => { 
						
					}), new Command(async () => {
						// After a confirmed delete, the panels are hidden and the button is reset
						// before the strip is rebuilt without the deleted event.
						if (await DisplayAlert("Delete Saved Event?", "This will remove the event from your Saved Events.", "Yes", "Cancel"))
						{
							await App.Database.DeleteEventAsync(ev);
							TogglePanels(false);
							ButtonEditSavedEvents.Text = "Edit";
							PopulateSavedEvents();
						}
					}));
					// Panels are collected so the Edit button can fade them; each rebuild starts
					// the list afresh.
					panels.Add(panel);
					Grid eventTile = new Grid();
					eventTile.WidthRequest = panelWidth;
					eventTile.RowDefinitions.Add(new RowDefinition() { Height = panelHeight });
					if (!string.IsNullOrEmpty(ev.BannerURL))
					{
						Image eventImage = new Image();
						eventImage.Margin = 0;
						eventImage.VerticalOptions = LayoutOptions.FillAndExpand;
						eventImage.HorizontalOptions = LayoutOptions.FillAndExpand;
						eventImage.Aspect = Aspect.AspectFit;
						App.FileHelper.LoadImageFromUrl(ev.BannerURL, eventImage, new List<string>() { "Images" });
						eventTile.Children.Add(eventImage, 0, 0);
						// The edit panel sits in the same cell as the banner so it overlays it.
						eventTile.Children.Add(panel,0,0);
					}
					else
					{
						Label eventLabel = new Label();
						eventLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
						eventLabel.VerticalOptions = LayoutOptions.FillAndExpand;
						eventLabel.VerticalTextAlignment = TextAlignment.Center;
						eventLabel.HorizontalTextAlignment = TextAlignment.Center;
						eventLabel.Text = ev.LongName;
						eventTile.Children.Add(eventLabel, 0, 0);
						eventTile.Children.Add(panel, 0, 0);
					}

					// Tapping a tile follows the same path as choosing the event from the list.
					eventTile.GestureRecognizers.Add(new TapGestureRecognizer() { Command = new Command(() => {
						EventSelected(ev);
					}) });
					ScrollviewContent.Children.Add(eventTile);
				}
			}
		}

		async void EventsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Setting SelectedItem to null at the end raises ItemSelected again; this check
			// ignores that second call.
			if (((ListView)sender).SelectedItem == null)
			{
				return;
			}
			var selectedItem = (e.SelectedItem as EventModel).Data;
			var savedEvents = await App.Database.GetEventsAsync();
			// An event that is already saved opens from its stored copy without a prompt; any
			// other event needs confirmation first.
			if (savedEvents.Any(x => x.Id == selectedItem.Id))
			{
				EventSelected(savedEvents.First(x => x.Id == selectedItem.Id));
			}
			else
			{
				var saveEvent = await DisplayAlert("Download Event", "Do you want to download and save the content for " + selectedItem.LongName + "?", "Yes", "No");
				if (saveEvent)
				{
					EventSelected(selectedItem);
				}
			}
			((ListView)sender).SelectedItem = null;
		}

		async void EventSelected(EventItem ev)
		{
			AnalyticsTracker.TrackEventSelected(ev);
			// Uses the event's own API base URL when it has one, otherwise the app default.
			var apiHelper = new SelrorioApiHelper(string.IsNullOrWhiteSpace(ev.ApiBaseURL) ? AppSettings.API_BASE_URL : ev.ApiBaseURL);
			if (ev.isActive == 0)
			{
				await DisplayAlert("Unavailable", "This Event is currently unavailable. Please select another Event to continue.", "Ok");
				return;
			}

            // Guid.Parse throws if the app setting is not a valid GUID.
            var apiId = Guid.Parse(AppSettings.AppID);
            if (ev.AppID != apiId)
			{
				var name = await apiHelper.GetAppNameAsync(ev.AppID);
				await DisplayAlert("Unavailable", "This Event has moved to another App: " + name, "Ok");
				return;
			}
			var defs = App.StorageManager;
			// Saved before the download, so the next appearance of this page goes straight to this
			// event.
			defs.Save(AppConstants.kCurrentEventId, ev.Id.ToString());
			var kLastUpdate = String.Concat(AppConstants.LastUpdate_SplashScreensForEvent, ev.Id);
			// "0" is used when this event's splash screens have never been fetched.
			var lastUpdate = defs.StringForKey(kLastUpdate) ?? "0";
			var splashScreens = await apiHelper.GetSplashScreensForEventAsync(ev.Id, lastUpdate);
			foreach (var item in splashScreens)
			{
				item.EventID = ev.Id;
				// Keeps the greatest LastUpdate by string comparison; with a stored "5" and items
				// "7" and "6", "7" is kept.
				if (item.LastUpdate.CompareTo(lastUpdate) > 0)
				{
					lastUpdate = item.LastUpdate;
				}
				item.EventID = ev.Id;
				await App.Database.SaveSplashScreen(item);
			}
			// Written after the loop, so the next fetch asks only for splash screens newer than
			// this stamp.
			defs.Save(kLastUpdate, lastUpdate);
			await Navigation.PushAsync(new EventSplashPage());
		}
	}
}
