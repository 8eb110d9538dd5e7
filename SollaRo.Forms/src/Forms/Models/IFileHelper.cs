/*
 * Platform file services: the local SQLite and personal folder paths, navigation bar colours as
 * hex text, and images from a URL, stored under directory components and shown in an Image.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace SollaRo.Forms.Models
{
    public interface IFileHelper
    {
        string GetLocalSqliteDatabasePath(string filename);
        string GetPersonalDirectoryPath();
        void SetNavigationBarColors(string hexColor, string foregroundHexColor);
        string GetPathForDownloadedImageFromUrl(string url, List<string> directoryComponents, string filename = null, bool shouldDownload = true);
        void LoadImageFromUrl(string url, Image imageView, List<string> directoryComponents, string filename = null, bool displayDefault = true, bool saveFile = true);
    }
}
