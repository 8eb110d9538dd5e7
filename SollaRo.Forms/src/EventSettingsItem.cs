/*
 * Per-event header and main color settings stored in SQLite under Id; EventID is nullable, so a
 * row may carry no event.
 */
using System;
using SQLite;
namespace SollaRo
{
    public class EventSettingsItem
    {
        [PrimaryKey]

        public Guid Id { get; set; }
        public string HeaderBackgroundColor { get; set; }
        public string HeaderForegroundColor { get; set; }
        public string MainBackgroundColor { get; set; }
        public string MainForegroundColor { get; set; }
        public string LastUpdate { get; set; }
        public Guid? EventID { get; set; }
    }
}
