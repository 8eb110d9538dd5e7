/*
 * Event section record stored in SQLite under Id, loaded by GetSectionsForEventAsync or in
 * FullEventContent; its Id is the sectionId the per-section list calls take.
 */
using System;
using SQLite;
namespace SollaRo
{
    public class SectionItem
    {
        [PrimaryKey]
        
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SectionType { get; set; }
        public Guid EventID { get; set; }
        public string IconURL { get; set; }
        public string LastUpdate { get; set; }
        public int SortOrder { get; set; }
        public int isActive { get; set; }
        public int RequiresLogin { get; set; }
        public string DestinationURL { get; set; }
    }
}
