/*
 * Attendee record stored in SQLite under Id, filled from the Attendees endpoint or
 * FullEventContent; SectionID and EventID tie it to its section and event, and isActive is an int
 * flag.
 */
using System;
using SQLite;

namespace SollaRo
{
    public class AttendeeItem
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Company { get; set; }
        public string LastUpdate { get; set; }
        public int SortOrder { get; set; }
        public int isActive { get; set; }
        public Guid SectionID { get; set; }
        public Guid EventID { get; set; }
        public string ImageURL { get; set; }
        public string DisplayName { get; set; }

    }
}
