/*
 * Event record stored in SQLite under Id. Besides names, dates and images, it carries per-event
 * presentation data: HTML for the detail views of sessions, speakers, attendees, content items,
 * info views and exhibitors, plus shared CSS, JavaScript and color strings. It arrives from
 * SearchEventsAsync, GetSimpleEventsAsync, GetFullEventAsync and as FullEventContent.Event.
 */
using System;
using SQLite;

namespace SollaRo
{
    public class EventItem 
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public string LongName { get; set; }
        public string ShortName { get; set; }
        /// <summary>
        /// Start and end are DateTime while other models keep times as strings, so the JSON must
        /// hold values Json.NET can parse as dates.
        /// </summary>
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string LastUpdate { get; set; }
        /// <summary>
        /// isActive and RequiresLogin are int flags here, whereas BannerAd uses bool for isActive.
        /// </summary>
        public int isActive { get; set; }
        public int SortOrder { get; set; }
        public string IconURL { get; set; }
        public string BannerURL { get; set; }
        public Guid AppID { get; set; }
        public int RequiresLogin { get; set; }
        public string ItemDetailsCSS { get; set; }
        public string SessionDetailsHTML { get; set; }
        public string SpeakerDetailsHTML { get; set; }
        public string AttendeeDetailsHTML { get; set; }
        public string ContentListItemDetailsHTML { get; set; }
        public string InfoViewDetailsHTML { get; set; }
        public string ExhibitorDetailsHTML { get; set; }
        public string EventDigestHTML { get; set; }
        public string ItemDetailsJavascript { get; set; }
        public string BackgroundColor { get; set; }
        public string ForegroundColor { get; set; }
        public string HeaderBackgroundColor { get; set; }
        public string HeaderForegroundColor { get; set; }
        public string PrimaryTextColor { get; set; }
        public string SecondaryTextColor { get; set; }
        public string MenuBackgroundColor { get; set; }
        public string MenuForegroundColor { get; set; }
        public string ApiBaseURL { get; set; }
        public string Location { get; set; }
    }
}
