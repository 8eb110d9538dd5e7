/*
 * Builds a dark, partly see-through overlay for one event item, with tappable icons that run the
 * commands the caller passes in. The static factory sets the model and the image fields, then
 * returns the panel hidden and at zero opacity with only the centred delete icon as its content.
 */
using System.Windows.Input;
using Xamarin.Forms;

using SollaRo.Forms.Models;

namespace SollaRo.Forms.Views
{
	public class EditPanel : ContentView
	{

		public EventItem Model { get; private set; }

		Image ImgMoveLeft;
		Image ImgMoveRight;
		Image ImgDelete;

		public static EditPanel CreatePanel(EventItem ev,int width,int height,ICommand MoveLeftClicked,ICommand MoveRightClicked,ICommand DeleteClicked)
		{
			// The 0.35 alpha darkens whatever lies underneath. IsVisible false and Opacity 0 both
			// have to change before anything shows.
			var panel = new EditPanel()
			{
				BackgroundColor = Color.FromRgba(0, 0, 0,0.35),
				WidthRequest = width,
				HeightRequest = height,
				IsVisible = false,
				Model = ev,
				Opacity=0
			};
			panel.ImgMoveLeft = new Image()
			{
				WidthRequest = 40,
				HeightRequest = 40,
			};
			panel.ImgMoveRight = new Image()
			{
				WidthRequest = 40,
				HeightRequest = 40,
				Source = "right_arrow_icon"
			};
			panel.ImgDelete = new Image()
			{
				WidthRequest = 40,
				HeightRequest = 40,
				Source = "trash_icon_round"
			};

			// Each icon gets its own tap recognizer, bound to the matching command from the
			// caller.
			panel.ImgMoveLeft.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = MoveLeftClicked
			});
			panel.ImgMoveRight.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = MoveRightClicked
			});
			panel.ImgDelete.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = DeleteClicked
			});
			// Centred so the delete icon sits in the middle of the overlay at any width and height.
			panel.ImgDelete.HorizontalOptions = LayoutOptions.Center;
			panel.ImgDelete.VerticalOptions = LayoutOptions.Center;

			panel.Content = panel.ImgDelete;

			return panel;
		}
	}
}
