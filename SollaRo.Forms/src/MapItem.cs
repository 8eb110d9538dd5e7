/*
 * Map record stored in SQLite under Id, with its image URL and the colors and text flag for its
 * areas; loaded per section by GetMapsForSectionAsync or in FullEventContent, with nullable links
 * and flags.
 */
using System;
using SQLite;

namespace SollaRo
{
    public class MapItem
    {
        [PrimaryKey]

        public Guid Id { get; set; }

        public string Name { get; set; }
        public string ImageURL { get; set; }
        public Guid? SectionID { get; set; }
        public Guid? EventID { get; set; }
        public string LastUpdate { get; set; }
        public int? SortOrder { get; set; }
        public int? isActive { get; set; }
        public string AreaColor { get; set; }
        public string AreaTextColor { get; set; }
        public int? ShowText { get; set; }
    }
}
