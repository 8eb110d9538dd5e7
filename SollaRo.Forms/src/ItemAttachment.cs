/*
 * Attachment record stored in SQLite under Id, sent in FullEventContent and in the session,
 * speaker and exhibitor description replies; LinkID may be null.
 */
using System;
using SQLite;

namespace SollaRo
{
    public class ItemAttachment
    {

        [PrimaryKey]

        public Guid Id { get; set; }

        public string Title { get; set; }
        public string ItemURL { get; set; }
        public string LastUpdate { get; set; }
        public int SortOrder { get; set; }
        public int isActive { get; set; }
        public Guid EventID { get; set; }
        public Guid? LinkID { get; set; }
    }

    class ItemLinks 
    {
    }
}
