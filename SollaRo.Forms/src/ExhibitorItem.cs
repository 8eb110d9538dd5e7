/*
 * Exhibitor list record stored in SQLite under Id, plus the reply type
 * GetExhibitorDescriptionAsync returns for one exhibitor.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace SollaRo
{
    public class ExhibitorItem
    {
        [PrimaryKey]

        public Guid Id { get; set; }

        public string Name { get; set; }
        public Guid SectionID { get; set; }
        public Guid EventID { get; set; }
        public string BoothNumber { get; set; }
        public string Description { get; set; }
        public string ExhibitorURL { get; set; }
        public string ImageURL { get; set; }
        public string LastUpdate { get; set; }
        public int SortOrder { get; set; }
        public int isActive { get; set; }
        public bool ShouldUpdateDescription { get; set; }
    }

    /// <summary>
    /// Has no PrimaryKey and is deserialized from the Exhibitors/{id} reply: full description and
    /// its attachments.
    /// </summary>
    public class ExhibitorDescriptionDto
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        public List<ItemAttachment> Attachments { get; set; }
    }
}
