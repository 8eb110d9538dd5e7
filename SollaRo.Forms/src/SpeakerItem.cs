/*
 * Speaker list record stored in SQLite under Id, plus SpeakerDto, the fuller reply of
 * GetSpeakerDescriptionAsync. The DTO repeats the record's data fields and adds attachments and
 * sessions, but has no PrimaryKey or ShouldUpdateDescription. A field added to one class must
 * therefore be added to the other by hand.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace SollaRo
{
    public class SpeakerItem
    {
        [PrimaryKey]
       
        public Guid Id { get; set; }
        public Guid SectionID { get; set; }
        public Guid EventID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Company { get; set; }
        public string LinkedInURL { get; set; }
        public string FacebookURL { get; set; }
        public string TwitterURL { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string LastUpdate { get; set; }
        public int  SortOrder { get; set; }
        public int isActive { get; set; }
        public  string ImageURL { get; set; }

        public bool ShouldUpdateDescription { get; set; }
    }

    public class SpeakerDto
    {
       
        public Guid Id { get; set; }
        public Guid SectionID { get; set; }
        public Guid EventID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public string Company { get; set; }
        public string LinkedInURL { get; set; }
        public string FacebookURL { get; set; }
        public string TwitterURL { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public string LastUpdate { get; set; }
        public int SortOrder { get; set; }
        public int isActive { get; set; }
        public string ImageURL { get; set; }

        /// <summary>
        /// Json.NET leaves these lists null when the reply omits them.
        /// </summary>
        public List<ItemAttachment> Attachments { get; set; }
        public List<SessionItem> Sessions { get; set; }
    }
}
