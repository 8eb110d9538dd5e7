/*
 * Drives an event picker page: PopulateList loads every event into both a master list and the
 * bound Events collection, and SearchCommand replaces Events with server-side search results.
 * Clearing SearchText restores Events from the master list rather than calling the server again. A
 * label registered through SetPlaceholderTextView is shown only when a search returns nothing.
 * PopulateList should run before searching so that clearing the text has something to restore.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Xamarin.Forms;

namespace SollaRo.Forms.ViewModels
{
    public class EventSelectionPageViewModel : INotifyPropertyChanged
    {
        private Page page;
        private string _searchText;
        private Command _searchCommand;

        public EventSelectionPageViewModel(Page page)
        {
            // The configured color is stored without a leading "#", so one is added to form a hex
            // color string.
            MainBackgroundColor = "#" + AppSettings.AppPrimaryColor;

            Events = new ObservableCollection<EventModel>();

            OriginalEvents = new List<EventModel>();

            this.page = page;
        }

        public void SetPlaceholderTextView(Label label) => SearchResultsPlaceholderLabel = label;

        /// <summary>
        /// Unfiltered copy of the last loaded events, used to refill Events when the search text is
        /// emptied.
        /// </summary>
        List<EventModel> OriginalEvents { get; set; }
        public ObservableCollection<EventModel> Events { get; set; }
        public string MainBackgroundColor { get; set; }


        public string SearchText
        {
            get => _searchText;

            set
            {
                // Only real changes notify and reset, so assigning the same value twice does not
                // rebuild the list.
                if (_searchText != value)
                {
                    _searchText = value;

                    // An empty or null value resets the list to the full set, while non-empty text
                    // only stores the value and waits for SearchCommand.
                    if (string.IsNullOrEmpty(value))
                    {
                        if (SearchResultsPlaceholderLabel != null)
                            SearchResultsPlaceholderLabel.IsVisible = false;

                        Events.Clear();

                        foreach (EventModel item in OriginalEvents)
                        {
                            Events.Add(item);
                        }
                    }

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SearchText)));
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The command is created on first access and cached, so bindings always receive the same
        /// instance.
        /// </summary>
        public ICommand SearchCommand =>
            _searchCommand = _searchCommand ?? new Command(
                                    DoSearchCommand,
                                    CanExecuteSearchCommand);

        public Label SearchResultsPlaceholderLabel { get; private set; }

        private async void DoSearchCommand()
        {
            if (string.IsNullOrEmpty(SearchText))
                return;

            var selrorioApiHelper = new SelrorioApiHelper(null, null);
            var results = await selrorioApiHelper.SearchEventsAsync(SearchText);

            // The placeholder shows for zero results and hides otherwise; it is skipped if no
            // label was registered.
            if (results.Count == 0)
            {
                if (SearchResultsPlaceholderLabel != null)
                    SearchResultsPlaceholderLabel.IsVisible = true;
            }
            else if (SearchResultsPlaceholderLabel != null)
                SearchResultsPlaceholderLabel.IsVisible = false;

            // Results replace the current list but leave OriginalEvents untouched, so clearing the
            // search still restores the full set.
            Events.Clear();

            foreach (EventItem item in results)
                Events.Add(GetModelFromEvent(item));
        }

        private bool CanExecuteSearchCommand()
        {
            return true;
        }

        public async Task PopulateList()
        {
            var selrorioApiHelper = new SelrorioApiHelper(null, null);

            Events.Clear();
            OriginalEvents.Clear();

            UserDialogs.Instance.ShowLoading("Loading Events");

            // If the call yields null, both lists stay empty and the loading indicator is still
            // hidden.
            var events = await selrorioApiHelper.GetSimpleEventsAsync();

            if (events != null)
            {
                foreach (EventItem item in events)
                {
                    var evnt = GetModelFromEvent(item);

                    // The same model instance goes into both collections, so restored items are
                    // the objects that were originally shown.
                    OriginalEvents.Add(evnt);
                    Events.Add(evnt);
                }
            }

            UserDialogs.Instance.HideLoading();
        }

        private EventModel GetModelFromEvent(EventItem item)
        {
            var evnt = new EventModel { Data = item };
            // Produces the start month name and day, a hyphen, then the end day and year; the
            // end's month is not shown, so ranges that cross months display only the end day.
            evnt.DateText = item.StartDate.ToString("MMMM d") +
                                                "-" +
                                                item.EndDate.ToString("d, yyyy");
            evnt.EventName = item.LongName;
            evnt.ImagePath = item.BannerURL;
            evnt.Location = item.Location;
            return evnt;

        }
    }
}
