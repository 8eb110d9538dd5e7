/*
 * Whole-event payload GetEventContent returns: the event plus every related list. On failure or
 * with no event id that method returns a new instance, so Event and every list are null, not
 * empty, and need checks before use.
 */
using System.Collections.Generic;
using SQLite;

namespace SollaRo
{
    public class FullEventContent
    {
        public EventItem Event { get; set; }
        public List<SectionItem> Sections { get; set; }
        public List<SessionItem> Sessions { get; set; }
        public List<SpeakerItem> Speakers { get; set; }
        public List<AttendeeItem> Attendees { get; set; }
        public List<ContentListItem> ContentListItems { get; set; }
        public List<ExhibitorItem> Exhibitors { get; set; }
        public List<ItemAttachment> ItemAttachments { get; set; }
        public List<SessionSpeakerLink> SessionSpeakerLinks { get; set; }
        public List<MapItem> Maps { get; set; }
        public List<MapArea> MapAreas { get; set; }
        
        public List<BannerAd> BannerAds { get; set; }
    }
}
