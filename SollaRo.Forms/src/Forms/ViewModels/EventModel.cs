namespace SollaRo.Forms.ViewModels
{
    /// <summary>
    /// Display strings for one event row, filled from Data by EventSelectionPageViewModel.
    /// </summary>
    public class EventModel
    {
        public EventItem Data { get; set; }
        public string EventName { get; set; }
        public string DateText { get; set; }
        public string ImagePath { get; set; }
        public string Location { get; set; }
    }
}
