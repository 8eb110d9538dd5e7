/*
 * Session record stored in SQLite under Id, plus the reply type GetSessionDescription returns.
 * Start and end times are strings as sent, not parsed dates, so any date logic must parse them
 * first.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace SollaRo
{
    public class SessionItem
    {

        [PrimaryKey]

        public Guid Id { get; set; }

        public string Title { get; set; }
        public string StartDateTime { get; set; }
        public string EndDateTime { get; set; }
        public string Description { get; set; }
        public int SortOrder { get; set; }
        public int isActive { get; set; }
        public string LastUpdate { get; set; }
        public string RoomLocation { get; set; }
        public Guid EventID { get; set; }
        public Guid SectionID { get; set; }
        public bool ShouldUpdateDescription { get; set; }
    }

    /// <summary>
    /// Has no PrimaryKey; carries one session's description together with its attachments and
    /// linked speakers.
    /// </summary>
    public class SessionItemDescriptionDto
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        public List<ItemAttachment> Attachments { get; set; }
        public List<SpeakerItem> Speakers { get; set; }
    }
}
