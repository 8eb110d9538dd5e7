/*
 * Splash screen record stored in SQLite under Id, fetched per event by
 * GetSplashScreensForEventAsync, with portrait and landscape image URLs and a display time in
 * seconds.
 */
using System;
using SQLite;
namespace SollaRo
{
    public class SplashScreenItem
    {
       
        [PrimaryKey]

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string PortraitImageURL { get; set; }
        public string LandscapeImageURL { get; set; }
        public string LastUpdate { get; set; }
        public int isActive { get; set; }
        public int SortOrder { get; set; }
        public int DurationSeconds { get; set; }
        public Guid EventID { get; set; }
    }
}
