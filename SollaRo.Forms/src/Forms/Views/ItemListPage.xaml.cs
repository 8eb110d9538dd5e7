using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SollaRo.Forms.ViewModels;

namespace SollaRo.Forms.Views
{
    // Code behind for ViewModel binding version of this page
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemListPage : ContentPage
    {
        // Getter/Setter for the bindable data collection (ItemListPageModel)
        public ObservableCollection<ItemListPageModel> DataModel { get; set; }

        // Declaration of custom event delegate.  This is a member (method) holder, which allows us to set a delegate as a method
        // that returns void (nothing), and takes two specific arguments.
        public delegate void ListItemSelected(object sender, SelectedItemChangedEventArgs e);
        /// <summary>
        /// Holds one handler at a time; assigning replaces any earlier one, and if it stays null,
        /// taps are simply cleared with no callback.
        /// </summary>
        public ListItemSelected ItemSelectionDelegate;

        // Standard constructor for the ItemListPage that sets internal references
        public ItemListPage()
        {
            // Must call so the framework can initialize the Xaml items (such as the list view, buttons, etc)
            InitializeComponent();

            // Prevent back button
            NavigationPage.SetHasBackButton(this, false);

            // Created once here, so SetData must refill this same collection rather than replace
            // it, or the list view would keep showing the old one.
            DataModel = new ObservableCollection<ItemListPageModel>();

            // Assing the itemsSource of the listView (mListView) to our itemsSource (expecting a collection of ItemListPageModels)
            mListView.ItemsSource = DataModel;

            // Register ourselves to the selected event of the list view.  This function will be called anytime an item is selected.
            mListView.ItemSelected += MListView_ItemSelected;
        }

        public void SetTitle(string title)
        {
            // Expects a non-null title string; the label simply shows whatever text it is given.
            ScreenTitle.Text = title;
        }

        public void SetData(List<ItemListPageModel> items)
        {
            // Clearing first means repeated calls replace the rows instead of appending to them.
            DataModel.Clear();
            // Throws if items is null, and the list will already have been cleared by then.
            foreach (var m in items)
                DataModel.Add(m);
        }


        // Get called when an item is selected.  The event argument also has a reference to the selected item.
        private void MListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // If there is no item selected (deselected maybe?), then return w/o doing anything
            if (e.SelectedItem == null)
                return;
            else
            {
                // If the delagate is not null, invoke it.  If it's not "set", then no one picks up the event
                ItemSelectionDelegate?.Invoke(sender, e);
            }
            // Deselecte your selected item
            ((ListView)sender).SelectedItem = null;
        }
    }
}
