namespace SollaRo.Forms.ViewModels
{
    /// <summary>
    /// Holds only a Title and raises no change notification when it is set.
    /// </summary>
    public class ItemListPageModel
    {
        public string Title { get; set; }
    }
}
