/*
 * Join row linking one session to one speaker by their Ids, stored in SQLite under its own Id and
 * delivered in FullEventContent, so a session can have several speakers and a speaker several
 * sessions.
 */
using System;

using SQLite;
using SollaRo.Forms;

namespace SollaRo
{
    public class SessionSpeakerLink
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public Guid SessionID { get; set; }
        public Guid SpeakerID { get; set; }

        public string LastUpdate { get; set; }
        public int SortOrder { get; set; }
        public int isActive { get; set; }
        public Guid EventID { get; set; }
    }
}
