/*
 * Holds one exhibitor's name, booth number and model for a list row.
 */
using System.Collections.Generic;

namespace SollaRo.Forms.Views
{
    public class ExhibitorListItem
    {
        string _imageUrl;

        public string Name { get; set; }

        public string BoothNumber { get; set; }

        public ExhibitorItem Model { get; set; }

        public string ImageURL
        {
            // The setter keeps the raw URL, and each read turns it into a downloaded-image path
            // under "Icons".
            get { return App.FileHelper.GetPathForDownloadedImageFromUrl(_imageUrl, new List<string> { "Icons" }, null, true); }
            set { _imageUrl = value; }
        }
    }
}
