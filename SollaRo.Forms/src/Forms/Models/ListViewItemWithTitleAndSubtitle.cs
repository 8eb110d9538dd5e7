/*
 * A list row with title and subtitle text plus the object it stands for.
 */
namespace SollaRo.Forms.Models
{
	public class ListViewItemWithTitleAndSubtitle
	{
		public string Title { get; set; }
		public string Subtitle { get; set; }

		public object Model { get; set; }
	}
}
