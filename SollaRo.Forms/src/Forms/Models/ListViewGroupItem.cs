/*
 * An observable collection that also carries a group name and background and text colours, for
 * grouped lists.
 */
using System.Collections.ObjectModel;

namespace SollaRo.Forms.Models
{
    public class ListViewGroupItem<T> : ObservableCollection<T>
    {
        public string Name { get; set; }
		public string BackgroundColor { get; set; }
		public string TextColor { get; set; }
    }
}
