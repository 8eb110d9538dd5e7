/*
 * Banner ad record stored in SQLite under Id and delivered in FullEventContent; unlike most item
 * types here, section, event, order and display duration are nullable and isActive is a bool.
 */
using System;
using SQLite;

namespace SollaRo
{
    public class BannerAd
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SmallImageURL { get; set; }
        public string MediumImageURL { get; set; }
        public string LargeImageURL { get; set; }
        public Guid? SectionID { get; set; }
        public bool isActive { get; set; }
        public int? SortOrder { get; set; }
        public string LastUpdate { get; set; }
        public Guid? EventID { get; set; }
        /// <summary>
        /// Json.NET and SQLite both match on this exact property name, so renaming it changes which
        /// JSON field and column it binds to.
        /// </summary>
        public double? DiplayDuration { get; set; }
        public bool ShowOnMainMenu { get; set; }
        public string DestinationURL { get; set; }
        public bool ShowInSections { get; set; }
    }
}
