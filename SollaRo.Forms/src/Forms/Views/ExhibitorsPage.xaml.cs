/*
 * Shows the exhibitors of one section in a list grouped by first letter, after syncing them from
 * the remote API into the local database. The constructor starts LoadData without waiting for it.
 * LoadData fetches the changes since a per-section marker kept in StorageManager, saves or deletes
 * each item, and stores the newest marker. It then rebuilds the grouped list from the database and
 * loads the banner ads. Selecting an item may first fetch its description and attachments, then
 * renders it as HTML and opens a details page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SollaRo.Forms.Models;

namespace SollaRo.Forms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExhibitorsPage : ContentPage
    {
        SelrorioApiHelper apiHelper;
        public ExhibitorsPage(Guid sectionId)
        {
            InitializeComponent();
            apiHelper = new SelrorioApiHelper(null, null);
            // LoadData is async void, so the constructor returns before the title, list or ads are
            // filled in.
            LoadData(sectionId);
            ExhibitorsListView.ItemSelected += ExhibitorsListView_ItemSelected;
        }

        async void ExhibitorsListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            //Ignore any deselect
            if(e.SelectedItem == null)
            {
                // The last line of this handler sets SelectedItem to null, which raises this event
                // again with a null item; this return stops that second call.
                return;
            }

            var selectedItem = e.SelectedItem as ExhibitorListItem;
            ExhibitorItem item = selectedItem.Model;
            AnalyticsTracker.TrackSelectedItem(item);
            // LoadData sets this flag on every item the API returns, so the description is fetched
            // once after each sync change. If the call returns null, the flag stays set and the
            // fetch is retried on the next selection.
            if (item.ShouldUpdateDescription)
            {
                var updatedItem = await apiHelper.GetExhibitorDescriptionAsync(item.Id);
                if (updatedItem != null)
                {
                    item.Description = updatedItem.Description;
                    item.ShouldUpdateDescription = false;
                    await App.Database.SaveExhibitorItem(item);

					//Update Attachments                 
                    await UpdateAttachmentsForExhibitor(item, updatedItem.Attachments);
                }
            }

            ItemHtmlParser parser = new ItemHtmlParser();
            var html = await parser.GetExhibitorHtmlAsync(item);
            await Navigation.PushAsync(new ItemDetailsPage(html));
            ((ListView)sender).SelectedItem = null;
        }

		/// <summary>
		/// Merges the attachment list from the API into the local database for one exhibitor. A
		/// nonzero isActive means the attachment is upserted, and zero means it is deleted.
		/// </summary>
		async Task UpdateAttachmentsForExhibitor(ExhibitorItem item, List<ItemAttachment> attachments)
		{
			// A reply without an attachment list changes nothing.
			if (attachments == null)
				return;
			// The local list is used only to check which ids already exist; a matching row is
			// reloaded by id, and the incoming fields are copied onto it.
			var currItems = await App.Database.GetAttachmentsForLinkIdAsync(item.Id);
            foreach(var attachment in attachments)
            {
                if (attachment.isActive != 0)
				{
					if (currItems.Any(n => n.Id == attachment.Id))
					{
						var currAttachment = await App.Database.GetAttachmentByIdAsync(attachment.Id);
						currAttachment.EventID = attachment.EventID;
						currAttachment.isActive = attachment.isActive;
						currAttachment.ItemURL = attachment.ItemURL;
						currAttachment.LastUpdate = attachment.LastUpdate;
						// LinkID is always set to the exhibitor's id, whatever the API sent.
						currAttachment.LinkID = item.Id;
						currAttachment.SortOrder = attachment.SortOrder;
						currAttachment.Title = attachment.Title;

						await App.Database.SaveItemAttachment(currAttachment);
					}
					else
					{
                        attachment.LinkID = item.Id;
						await App.Database.SaveItemAttachment(attachment);
					}
                }
                else
                {
                    await App.Database.DeleteItemAttachmentAsync(attachment);
				}
			}
		}
	

        async void LoadData(Guid sectionId)
        {
            Title = await App.Database.GetSectionNameForIdAsync(sectionId);
            //First from DB
            var exhibitors = await App.Database.GetExhibitorsForSectionAsync(sectionId);
            //Call API
            string kLastUpdate = $"{sectionId}_LastUpdate";
            // The marker defaults to "0" when none is stored, and the API is asked only for
            // changes after it.
            string lastUpdate = App.StorageManager.StringForKey(kLastUpdate) ?? "0";

            var response = await apiHelper.GetExhibitorsForSectionAsync(sectionId, lastUpdate);
            foreach (var item in response)
            {
                // Keeps the largest LastUpdate, compared as strings. For example, with marker "0"
                // and items "5" then "3", the saved marker ends as "5".
                if(item.LastUpdate.CompareTo(lastUpdate) > 0)
                {
                    lastUpdate = item.LastUpdate;
                }

                if (item.isActive != 0)
                {
                    item.ShouldUpdateDescription = true;
				    await App.Database.SaveExhibitorItem(item);
                }
                else
                {
                    await App.Database.DeleteExhibitorItem(item);
                }
            }

            //Save  lastUpdate timestamp
            App.StorageManager.Save(kLastUpdate, lastUpdate);

			//Get everything from local db
			exhibitors = await App.Database.GetExhibitorsForSectionAsync(sectionId);
            // A new group starts only when the first letter changes, so the list must be sorted.
            // Unsorted names such as "Bolt", "Axe", "Bee" would give two separate "B" groups.
            exhibitors = exhibitors.OrderBy(n =>n.Name).ToList();
			//Section the Results
            var currentGroup = new ListViewGroupItem<ExhibitorListItem>();
			var groups = new ObservableCollection<ListViewGroupItem<ExhibitorListItem>>();

			// The current event supplies the header colours for each group.
			var currEventId = Guid.Parse(App.StorageManager.StringForKey(AppConstants.kCurrentEventId));
			var currEvent = await App.Database.GetEventAsync(currEventId);

			foreach (var item in exhibitors)
            {
				// Letters are upper-cased, so "apple", "Axe" and "Bolt" give group "A" with two
				// items and group "B" with one.
				var currGroup = item.Name[0].ToString().ToUpper();
                if (string.IsNullOrEmpty(currentGroup.Name) ||  currGroup.CompareTo(currentGroup.Name) != 0)
                {
                    // The first group starts with an empty Name, so it is never added to the list.
                    if (currentGroup.Count > 0)
                    {
                        groups.Add(currentGroup);
                    }

					currentGroup = new ListViewGroupItem<ExhibitorListItem>
					{
						Name = currGroup,
						TextColor = $"#{currEvent.HeaderForegroundColor}",
						BackgroundColor = $"#{currEvent.HeaderBackgroundColor}"
					};
                }

                currentGroup.Add(new ExhibitorListItem
                {
                    BoothNumber = item.BoothNumber,
                    ImageURL = item.ImageURL,
                    Model = item,
                    Name = item.Name
                });
            }

			// The last group is added after the loop. An empty section produces no groups at all.
			if (currentGroup.Count > 0)
			{
				groups.Add(currentGroup);
			}
           
			ExhibitorsListView.ItemsSource = groups;

            var bannerAds = await App.Database.GetBannerAdsForSectionAsync(sectionId);
            ViewBannerAd.SetAds(bannerAds);
        }
    }
}
