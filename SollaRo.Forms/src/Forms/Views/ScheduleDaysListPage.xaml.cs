/*
 * Lists one section's session days, each with its session count, under a single colored group, and
 * shows the section's banner ads. Tapping a day or the full-schedule button opens a
 * ScheduleListPage for the stored section id, given either that day's title or null. The
 * constructor starts GetSessions without awaiting it, so the list, title and ads fill in after the
 * page is built.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using SollaRo.Forms.Models;

namespace SollaRo.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleDaysListPage : ContentPage
    {
        Guid sectionId;
        public ScheduleDaysListPage(Guid id)
        {
            InitializeComponent();
            sectionId = id;
                
            GetSessions(id);
            FullScheduleButton.Clicked += FullScheduleButton_Clicked;
        }

        void FullScheduleButton_Clicked(object sender, EventArgs e)
        {
            PerformSegue("FULL SCHEDULE");
        }

        async void GetSessions(Guid id)
        {
            SectionItem theSection = await App.Database.GetSectionById(id);
            EventItem theEvent = await App.Database.GetEventAsync(theSection.EventID);
            // The group header colors come from the event that owns the section, with "#" put in
            // front to make color strings.
            ListViewGroupItem<ScheduleDayItem> currentGroup = new ListViewGroupItem<ScheduleDayItem>
            {
            
                Name = "Schedule by Day",
                TextColor = "#" + theEvent.HeaderForegroundColor,
                BackgroundColor = "#" + theEvent.HeaderBackgroundColor
            };
            var groups = new ObservableCollection<ListViewGroupItem<ScheduleDayItem>>();
            Title = await App.Database.GetSectionNameForIdAsync(id);
            var days = await App.Database.GetSessionDaysForSectionAsync(id);
            foreach (var item in days)
            {
                // Each day runs its own query, and only the size of the result is used, so a day
                // with 3 sessions shows "3 Sessions".
                var sessions = (await App.Database.GetSessionsForDayInSectionAsync(id, item));

                currentGroup.Add(new ScheduleDayItem
                {
                    Title = item,
                    Subtitle = sessions.Count + " Sessions"
                });
            }

            groups.Add(currentGroup);

            ScheduleDaysListView.ItemsSource = groups;
            ScheduleDaysListView.ItemSelected += ScheduleDaysListView_ItemSelected;

            var ads = await App.Database.GetBannerAdsForSectionAsync(id);

            ViewBannerAd.SetAds(ads);
        }

        void ScheduleDaysListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            var item = e.SelectedItem as ScheduleDayItem;
            // Clearing the selection afterwards lets the same day be tapped again, and the null
            // event this raises is ignored by the check above.
            PerformSegue(item.Title);
            ((ListView)sender).SelectedItem = null;
        }

      
        async void PerformSegue(string filter)
        {
            Page page = null;
            // The match ignores case, so a day whose title is "Full Schedule" would also open the
            // list with a null filter.
            if(filter.ToUpper().Equals("FULL SCHEDULE"))
            {
                page = new ScheduleListPage(sectionId, null);
            }
            else
            {
                page = new ScheduleListPage(sectionId, filter);
            }
            if(page != null)
            {
                await Navigation.PushAsync(page);
            }
        }

    }
}
