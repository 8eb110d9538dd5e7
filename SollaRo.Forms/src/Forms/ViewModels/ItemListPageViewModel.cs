/*
 * Exposes a DataModel collection of ItemListPageModel items and a property change notification
 * helper for an item list page.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SollaRo.Forms.ViewModels
{
    public class ItemListPageViewModel : INotifyPropertyChanged {

        /// <summary>
        /// Declared as a public field rather than a property, and it starts as null.
        /// </summary>
        public ObservableCollection<ItemListPageModel> DataModel;

        public ItemListPageViewModel() {}

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no argument is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
