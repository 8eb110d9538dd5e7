/*
 * Loads a map's image into an absolute layout and overlays a tinted, tappable box for each map
 * area that has at least one session or exhibitor, sizing everything from one square width. The
 * map is drawn only on the first OnAppearing; after that, taps drive navigation. Tapping an area
 * with exactly one exhibitor opens that exhibitor's details directly; otherwise the flip control
 * turns and its back side lists the area's sessions and exhibitors in groups. Selecting a row
 * builds HTML for the item and pushes a details page, and the back command flips the control
 * again. PopulateMap sets currentEvent, and AreaTapped later reads it for group colors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SollaRo.Forms.Models;

namespace SollaRo.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InteractiveMapView : ContentPage
    {
        /// <summary>
        /// Set before PopulateMap runs, so returning to this page after a pushed details page is
        /// popped does not rebuild the overlays.
        /// </summary>
        private bool mapLoaded;

        private MapItem map;
        /// <summary>
        /// Assigned in PopulateMap and read in AreaTapped for the group header colors.
        /// </summary>
        private EventItem currentEvent;
        private Image mapImage;

        public ICommand BackButtonCommand { get; private set; }

        public InteractiveMapView(MapItem map)
        {
            InitializeComponent();

            this.map = map;

            Title = map.Name;

            BackButtonCommand = new Command(() =>
            {
                // Toggles rather than sets, so the same command works from whichever side is
                // showing.
                FlipViewControl.IsFlipped = !FlipViewControl.IsFlipped;
                FlipViewControl.FrontView.IsVisible = false;
                FlipViewControl.FrontView.IsVisible = true;
            });

            // Bindings inside the flip control resolve against this page, which exposes
            // BackButtonCommand to them.
            FlipViewControl.BindingContext = this;

            LvOccupants.ItemSelected += LvOccupants_ItemSelected;
        }

        async void LvOccupants_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The handler itself clears the selection at the end, which raises this event again
            // with null; this return ignores that second call.
            if (e.SelectedItem == null)
                return;

            var itemSelected = e.SelectedItem as MapAreaListItem;

            var itemHtmlParser = new ItemHtmlParser();

            // isSession decides which type Model holds: AreaTapped sets it to true for sessions
            // and leaves it false for exhibitors.
            if (itemSelected.isSession)
            {
                var sessionHtml = await itemHtmlParser.GetSessionItemHtmlAsync(itemSelected.Model as SessionItem);
                await Navigation.PushAsync(new ItemDetailsPage(sessionHtml));
            }
            else
            {
                var exhibitorHtml = await itemHtmlParser.GetExhibitorHtmlAsync(itemSelected.Model as ExhibitorItem);
                await Navigation.PushAsync(new ItemDetailsPage(exhibitorHtml));
            }

            ((ListView)sender).SelectedItem = null;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!mapLoaded)
            {
                mapLoaded = true;
                PopulateMap();
            }
        }

        async void PopulateMap()
        {
            // The stored event id is a string; Guid.Parse throws if it is null or not in GUID
            // form.
            Guid eventID = Guid.Parse(App.StorageManager.StringForKey(AppConstants.kCurrentEventId));
            currentEvent = await App.Database.GetEventAsync(eventID);

            List<MapArea> areas = await App.Database.GetMapAreasForMapIdAsync(map.Id);

            AbsoluteLayout layout = AndroidLayout.MapLayout;
            // Clearing first keeps the image and the area boxes from being added twice.
            layout.Children.Clear();

            double maxWidth = layout.Width;

            // Before the first layout pass, Width is still -1, so the screen width is used
            // instead.
            if (maxWidth <= 0)
            {
                maxWidth = App.ScreenWidth;
            }

            // The image is square, and every area coordinate below is multiplied by the same
            // maxWidth. PosX, PosY, Width and Height are therefore fractions of the width,
            // vertical ones included: with maxWidth 400, PosY 0.25 and Height 0.1 give a box at y
            // 100 that is 40 high.
            mapImage = new Image
            {
                WidthRequest = maxWidth,
                HeightRequest = maxWidth,
                Aspect = Aspect.AspectFit
            };

            AbsoluteLayout.SetLayoutBounds(mapImage, new Rectangle(0, 0, maxWidth, maxWidth));
            // None means the bounds rectangle is in absolute units, not proportions of the layout.
            AbsoluteLayout.SetLayoutFlags(mapImage, AbsoluteLayoutFlags.None);
            // The image is added before any area box, so the boxes are drawn over it.
            layout.Children.Add(mapImage);

            App.FileHelper.LoadImageFromUrl(map.ImageURL, mapImage, new List<string> { "Maps" }, null, false, true);

            foreach (var area in areas)
            {
                // These lookups use area.EventID, while AreaTapped repeats them with map.EventID.
                List<SessionItem> sessionsForArea = await App.Database.GetSessionsForMapAreaAsync(area.EventID, area.Name);
                List<ExhibitorItem> exhibitorsForArea = await App.Database.GetExhibitorsForMapAreaAsync(area.EventID, area.Name);

                // Areas with neither sessions nor exhibitors get no box and cannot be tapped.
                if (sessionsForArea.Count > 0 || exhibitorsForArea.Count > 0)
                {
                    Color color;
                    string hexColor = map.AreaColor;

                    if (string.IsNullOrEmpty(hexColor))
                    {
                        // With no area color set, the event header background is reused at 0.35
                        // alpha, so the map shows through the box.
                        var backgroundColor = Color.FromHex("#" + currentEvent.HeaderBackgroundColor);
                        color = Color.FromRgba(backgroundColor.R, backgroundColor.G, backgroundColor.B, 0.35);
                    }
                    else
                    {
                        // Colors are stored without the leading #, so it is prepended before
                        // parsing.
                        color = Color.FromHex("#" + hexColor);
                    }

                    StackLayout stackLayout = new StackLayout
                    {
                        BackgroundColor = color
                    };

                    // ShowText is nullable; labels appear only when it is set and non-zero.
                    if (map.ShowText != null && map.ShowText != 0)
                    {
                        Color textColor;
                        if (string.IsNullOrEmpty(map.AreaTextColor))
                        {
                            textColor = Color.Black;
                        }
                        else
                        {
                            textColor = Color.FromHex("#" + map.AreaTextColor);
                        }

                        var label = new Label
                        {
                            FontSize = 6,
                            TextColor = textColor,
                            Text = area.Name,
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                        };

                        stackLayout.Children.Add(label);
                    }

                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    // The foreach variable is fresh on each iteration, so each box's handler
                    // reports its own area.
                    tapGestureRecognizer.Tapped += async (sender, e) => await AreaTapped(area);

                    stackLayout.GestureRecognizers.Add(tapGestureRecognizer);
                    AbsoluteLayout.SetLayoutBounds(stackLayout, new Rectangle(
                        area.PosX.Value * maxWidth,
                        area.PosY.Value * maxWidth,
                        area.Width.Value * maxWidth,
                        area.Height.Value * maxWidth));

                    AbsoluteLayout.SetLayoutFlags(stackLayout, AbsoluteLayoutFlags.None);
                    layout.Children.Add(stackLayout);
                }
            }
        }

        async Task AreaTapped(MapArea area)
        {
            var exhibitorsForArea = await App.Database.GetExhibitorsForMapAreaAsync(map.EventID, area.Name);

            // One exhibitor goes straight to its details even if the area also has sessions; zero
            // or several exhibitors show the list.
            if (exhibitorsForArea.Count == 1)
            {
                var exhibitor = exhibitorsForArea.First();

                var itemHtmlParser = new ItemHtmlParser();
                var exhibitorHtml = await itemHtmlParser.GetExhibitorHtmlAsync(exhibitor);
                await Navigation.PushAsync(new ItemDetailsPage(exhibitorHtml));
            }
            else
            {
                // The flip happens before the list data is loaded, so the back side may briefly
                // show the previous area's content.
                FlipViewControl.IsFlipped = !FlipViewControl.IsFlipped;

                var sessions = await App.Database.GetSessionsForMapAreaAsync(map.EventID, area.Name);
                // StartDateTime is a string in yyyy-MM-ddTHH:mm:ss form, so ordering the strings
                // gives chronological order.
                var sessionsForArea = sessions.OrderBy(n => n.StartDateTime).ToList();

                var shownItems = new List<ListViewGroupItem<MapAreaListItem>>();
                var sessionGroup = new ListViewGroupItem<MapAreaListItem>()
                {
                    Name = "Sessions",
                    TextColor = "#" + currentEvent.HeaderForegroundColor,
                    BackgroundColor = "#" + currentEvent.HeaderBackgroundColor
                };

                foreach (var session in sessionsForArea)
                {
                    var dateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
                    var dateFormat = "dddd, MMMM d, h:mm tt";

                    // A session whose start or end fails this exact parse is left out of the list
                    // without notice.
                    if (DateTime.TryParseExact(session.StartDateTime, dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime sessionStart)
                            && DateTime.TryParseExact(session.EndDateTime, dateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out DateTime sessionEnd))
                    {
                        // The subtitle gives weekday, month, day and start time, then only the end
                        // time, formatted in the current culture.
                        sessionGroup.Add(new MapAreaListItem()
                        {
                            Title = session.Title,
                            Model = session,
                            isSession = true,
                            Subtitle = sessionStart.ToString(dateFormat) + " - " + sessionEnd.ToString("h:mm tt"),
                        });
                    }
                }

                // Empty groups are not added, so an area can yield a list with only one group.
                if (sessionGroup.Count > 0)
                    shownItems.Add(sessionGroup);

                var exhibitorGroup = new ListViewGroupItem<MapAreaListItem>()
                {
                    Name = "Exhibitors",
                    TextColor = "#" + currentEvent.HeaderForegroundColor,
                    BackgroundColor = "#" + currentEvent.HeaderBackgroundColor
                };

                foreach (var exhibitor in exhibitorsForArea)
                {
                    exhibitorGroup.Add(new MapAreaListItem()
                    {
                        Title = exhibitor.Name,
                        Model = exhibitor
                    });
                }

                if (exhibitorGroup.Count > 0)
                    shownItems.Add(exhibitorGroup);

                LblAreaName.Text = area.Name;
                // A new list is assigned on every tap, replacing the previous area's rows.
                LvOccupants.ItemsSource = shownItems;
            }
        }
    }

}
