/*
 * Registered for IFileHelper on Android, this class builds paths under the app's personal folder
 * and caches remote images there. An image path is the personal folder, then the caller's
 * directory components, then a filename that defaults to the URL's last segment. Both image
 * methods use an existing local copy first, else fall back to the URL while DownloadFileFromUrl
 * writes the file into that folder.
 */
using System;
using System.IO;
using System.Net.Http;
using Splat;
using Xamarin.Forms;
using System.Collections.Generic;
using SollaRo.Forms.Droid;
using SollaRo.Forms.Models;

[assembly: Xamarin.Forms.Dependency(typeof(FileHelper))]
namespace SollaRo.Forms.Droid
{
    public class FileHelper : IFileHelper
    {
        public string GetLocalSqliteDatabasePath(string filename)
        {
            var path = Path.Combine(GetPersonalDirectoryPath(), filename);
            return path;
        }

        public string GetPersonalDirectoryPath()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        }

        public void SetNavigationBarColors(string hexColor, string foregroundHexColor)
        {
            Color.FromHex(hexColor);
        }

        public string GetPathForDownloadedImageFromUrl(string url, List<string> directoryComponents, string filename = null, bool shouldDownload = true)
        {
            var personalDirectoryPath = GetPersonalDirectoryPath();

            // Insert changes the caller's own list, so ["images"] becomes [personal folder,
            // "images"] after the call.
            directoryComponents.Insert(0, personalDirectoryPath);
            var directory = Path.Combine(directoryComponents.ToArray());
            if (string.IsNullOrEmpty(filename))
            {
                // A URL ending in /a/b.png gives b.png, while one ending in a slash gives an empty
                // name, so null is returned.
                filename = Path.GetFileName(url);
                if (string.IsNullOrEmpty(filename))
                {
                    return null;
                }
            }

            // An existing local file wins and its full path is returned. Otherwise the URL itself
            // is returned, so the caller can still load the image remotely.
            if (File.Exists(Path.Combine(directory, filename)))
            {
                return Path.Combine(directory, filename);
            }
            else
            {
                if (shouldDownload)
                {
                    DownloadFileFromUrl(url, directory, filename);
                }
                return url;

            }
        }

        /// <summary>
        /// Callers cannot await this async void method. The image source changes as each step
        /// finishes: a cached file, else the URL unless displayDefault is set, then optionally the
        /// downloaded file.
        /// </summary>
        public async void LoadImageFromUrl(string url, Xamarin.Forms.Image imageView, List<string> directoryComponents, string filename = null, bool displayDefault = true, bool saveFile = true)
        {
            var personalDirectoryPath = GetPersonalDirectoryPath();

            directoryComponents.Insert(0, personalDirectoryPath);
            var directory = Path.Combine(directoryComponents.ToArray());
            if (string.IsNullOrEmpty(filename))
            {
                filename = Path.GetFileName(url);
            }

            // With no filename passed and none in the URL, the image keeps its current source.
            if (string.IsNullOrEmpty(filename))
                return;

            Console.WriteLine("Loading File: " + filename);

            if (File.Exists(Path.Combine(directory, filename)))
            {
                Console.WriteLine("File already exists. Loading into ImageView");
                imageView.Source = Path.Combine(directory, filename);
            }
            else
            {
                Console.WriteLine("File Does not exist");

                // With displayDefault set, the source is left untouched until the download
                // finishes, so the view keeps whatever it already shows.
                if (displayDefault)
                {
                    Console.WriteLine("Loading default");
                }
                else
                {
                    Console.WriteLine("Not loading default, so pulling straight from url");
                    imageView.Source = url;
                }

                if (saveFile)
                {
                    Console.WriteLine("Saving file");
                    // A failed download returns quietly and leaves the image as set above.
                    try
                    {
                        await DownloadFileFromUrl(url, directory, filename);
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    Console.WriteLine("File saved");

                    if (displayDefault)
                    {
                        Console.WriteLine("Loading saved file into ImageView");
                        imageView.Source = Path.Combine(directory, filename);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the whole response into memory, creates the target folder if needed, then writes
        /// the bytes and replaces any file of that name. HTTP or IO failures reach the awaiting
        /// caller as exceptions.
        /// </summary>
        public async System.Threading.Tasks.Task DownloadFileFromUrl(string url, string directory, string filename)
        {

            // Save the file with HttpClient
            using (var client = new HttpClient())
            {
                var data = await client.GetByteArrayAsync(url);

                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }

                File.WriteAllBytes(Path.Combine(directory, filename), data);
            }
        }

        public string WriteContentToFile(string filename, string content)
        {
            return "";
        }
    }
}
