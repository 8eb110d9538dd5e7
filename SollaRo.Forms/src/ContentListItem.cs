/*
 * Content list entry stored in SQLite under Id; per-section lists come from
 * SimpleContentListItems, and GetContentListItemDescriptionAsync fetches one whole item of this
 * same type by Id.
 */
using System;
using SQLite;

namespace SollaRo
{
    public class ContentListItem
    {
        [PrimaryKey]
       
        public Guid Id { get; set; }

        public string Title { get; set; }
        public Guid SectionID { get; set; }
        public Guid EventID { get; set; }
        public string Description { get; set; }
        public string LastUpdate { get; set; }
        public int isActive { get; set; }
        public int SortOrder { get; set; }
       

        public string DestinationURL { get; set; }
        public bool ShouldUpdateDescription { get; set; }

    }
}
