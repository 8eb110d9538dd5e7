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

		/// <summary>
		/// Builds a tinted overlay sized to its tile, hidden and fully transparent until shown.
		/// Only the delete image becomes Content, so the move commands are wired but cannot be
		/// tapped while it holds the panel.
		/// </summary>
		public static EditPanel CreatePanel(EventItem ev,int wdth,int hght,ICommand MoveLeftClicked,ICommand MoveRightClicked,ICommand DeleteClicked)
		{
			var EdtPanel = new EditPanel()
			{
				BackgroundColor = Color.FromRgba(0, 0, 0,0.35),
				WidthRequest = wdth,
				HeightRequest = hght,
				IsVisible = false,
				Model = ev,
				Opacity=0
			};
			// No Source is set, so this image shows nothing.
			EdtPanel.ImgMoveLeft = new Image()
			{
				WidthRequest = 40,
				HeightRequest = 40,
			};
			EdtPanel.ImgMoveRight = new Image()
			{
				WidthRequest = 40,
				HeightRequest = 40,
				Source = "right_arrow_icon"
			};
			EdtPanel.ImgDelete = new Image()
			{
				WidthRequest = 40,
				HeightRequest = 40,
				Source = "trash_icon_round"
			};

			EdtPanel.ImgMoveLeft.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = MoveLeftClicked
			});
			EdtPanel.ImgMoveRight.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = MoveRightClicked
			});
			EdtPanel.ImgDelete.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = DeleteClicked
			});
			// Centred so the delete icon sits in the middle of the overlay at any wdth and hght.
			EdtPanel.ImgDelete.HorizontalOptions = LayoutOptions.Center;
			EdtPanel.ImgDelete.VerticalOptions = LayoutOptions.Center;

			EdtPanel.Content = EdtPanel.ImgDelete;

			return EdtPanel;
		}
	}
}
