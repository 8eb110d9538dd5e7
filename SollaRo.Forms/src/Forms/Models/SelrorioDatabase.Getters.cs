/*
 * Read queries over the locally stored event content, run on the shared database connection. Lists
 * are fetched by parent id (event, section, map, session or speaker) and mostly ordered by
 * SortOrder, DisplayName or StartDateTime. Single rows are looked up by Id, and those using
 * FirstOrDefaultAsync give null when nothing matches. A few methods work in memory too: session
 * start-time text becomes day names and back, and map areas are filtered by whether anything
 * refers to them.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace SollaRo.Forms.Models
{
	public partial class SelrorioDatabase
	{
        // EventItem getters
        public async Task<List<EventItem>> GetEventsAsync()
        {
            // With no filter and no OrderBy, every stored event comes back in query order.
            return await database.Table<EventItem>().ToListAsync();
        }

        public async Task<EventItem> GetEventAsync(Guid id)
        {   
            return await database.Table<EventItem>().Where(e => e.Id == id).FirstOrDefaultAsync();
        }
        
        // BannerAd getters
        public async Task<List<BannerAd>> GetBannerAdsForMainMenuAsync(Guid id)
        {
            // Only this event's ads flagged ShowOnMainMenu, lowest SortOrder first.
            return await database.Table<BannerAd>().Where(n => n.EventID == id && n.ShowOnMainMenu == true).OrderBy(n => n.SortOrder).ToListAsync();
        }

        public async Task<List<BannerAd>> GetBannerAdsForSectionAsync(Guid sectionId)
        {
            // FirstAsync rather than FirstOrDefaultAsync, so the section must exist; an unknown id
            // fails here instead of giving an empty list.
            var section = await database.Table<SectionItem>().Where(n => n.Id == sectionId).FirstAsync();
            // Two kinds of ad match: any with this SectionID, and ads of the section's event with
            // no SectionID and ShowInSections true; e.g. for section S of event E, an ad on S
            // shows whatever its ShowInSections, an ad on E only if it is true.
            return await database.Table<BannerAd>().Where(n => (n.SectionID == sectionId) || (n.EventID == section.EventID && n.SectionID == null && n.ShowInSections == true)).OrderBy(n => n.SortOrder).ToListAsync();
        }

        //SplashScreenItem getters
        public async Task<List<SplashScreenItem>> GetSplashScreensForEventAsync(Guid id)
        {            
            // isActive is compared with 0, so any nonzero value counts as active.
            return await database.Table<SplashScreenItem>().Where(e => e.EventID == id && e.isActive != 0).OrderBy(n => n.SortOrder).ToListAsync();
        }

        //SectionItem getters
        public async Task<List<SectionItem>> GetSectionsForEventAsync(Guid id)
        {
            return await database.Table<SectionItem>().Where(n => n.EventID == id).OrderBy(n => n.SortOrder).ToListAsync();
        }

        public async Task<SectionItem> GetSectionById(Guid id)
        {
            return await database.Table<SectionItem>().Where(n => n.Id == id).FirstOrDefaultAsync();
        }

        public async Task<String> GetSectionNameForIdAsync(Guid id)
        {
            SectionItem section =  await database.Table<SectionItem>().Where(n => n.Id == id).FirstOrDefaultAsync();
            return section.Name;
        }

        //AttendeeItem getters
        public async Task<List<AttendeeItem>> GetAttendeesForSectionAsync (Guid id)
        {
            return await database.Table<AttendeeItem>().Where(n => n.SectionID == id).OrderBy(n => n.DisplayName).ToListAsync();
        }

        public async Task<AttendeeItem> GetAttendeeItemAsync(Guid id)
        {
            return await database.Table<AttendeeItem>().Where(n => n.Id == id).FirstOrDefaultAsync();
        }

        //SessionItem getters
        public async Task<SessionItem> GetSessionItemAsync(Guid itemId)
        {
            return await database.Table<SessionItem>().Where(e => e.Id == itemId).FirstOrDefaultAsync();
        }

        public async Task<bool> SessionExistsAsync (Guid id)
        {
            // Existence is tested by loading the first matching row and checking it for null.
            return await database.Table<SessionItem>().Where(s => s.Id == id).FirstOrDefaultAsync() != null;
        }

        public async Task<List<string>> GetSessionDaysForSectionAsync (Guid id)
        {
            // StartDateTime is text; grouping on it drops repeated identical start times before
            // parsing, and with no ordering the days keep the order their first session came back
            // in.
            List<SessionItem> sessions = await database.Table<SessionItem>().Where(n => n.SectionID == id).ToListAsync();
            IEnumerable<string> qformatList = sessions.GroupBy(b => b.StartDateTime).Select(g => g.First().StartDateTime);
            List<string> formatList = new List<string>();

            // Only text in exactly this form parses; a stamp with fractional seconds or a trailing
            // zone marker doesn't match and is skipped without error.
            string desiredFormat = "yyyy-MM-ddTHH:mm:ss";
            // Weekday name, month name, day and year; ToString below uses the current culture's
            // names, and GetSessionsForDayInSectionAsync parses the same pattern back in that
            // culture.
            string outputFormat = "dddd MMMM d, yyyy";

            foreach (string dtStr in qformatList)
            {
                DateTime d;
                if (DateTime.TryParseExact(dtStr, desiredFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeLocal, out d))
                {
                    string outString = d.ToString(outputFormat);
                    // Several start times on one day give the same text, so sessions at 09:00 and
                    // 13:15 on one day yield a single item.
                    if(!formatList.Contains(outString))
                    {
                        formatList.Add(outString);
                    }
                }
            }
            return formatList;
        }

        /// <summary>
        /// day is expected as text made by GetSessionDaysForSectionAsync; parsed in the current
        /// culture, it is rewritten as yyyy-MM-dd for matching.
        /// </summary>
        public async Task<List<SessionItem>> GetSessionsForDayInSectionAsync (Guid sectionID, string day)
        {
            string desiredFormat = "yyyy-MM-dd";
            string outputFormat = "dddd MMMM d, yyyy";
            DateTime d;
            //2017-07-12T13:15:00
            if (DateTime.TryParseExact(day, outputFormat, System.Globalization.CultureInfo.CurrentCulture, System.Globalization.DateTimeStyles.AssumeLocal, out d))
            {
                string dtStr = d.ToString(desiredFormat);
                // A session matches when its StartDateTime text contains that date part anywhere,
                // so stored stamps must write the date in the same yyyy-MM-dd form.
                return await database.Table<SessionItem>().Where( n => n.SectionID == sectionID && n.StartDateTime.Contains(dtStr)).ToListAsync();
            }
            else
            {
                // Text that doesn't parse, such as a day formatted under another culture, gives an
                // empty list rather than an error.
                return new List<SessionItem>();
            }
        }

        public async Task<List<SessionItem>> GetSessionsForSectionAsync(Guid id)
        {
            // StartDateTime is text, so this orders by string; in the yyyy-MM-ddTHH:mm:ss form
            // that is also time order.
            return await database.Table<SessionItem>().Where(n => n.SectionID == id).OrderBy(n => n.StartDateTime).ToListAsync();
        }

        public async Task<List<SessionItem>> GetSessionsForMapAreaAsync(Guid? eventId, string areaName)
        {
            // Sessions are tied to a map area only by text: RoomLocation must equal the area name
            // within the same event.
            return await database.Table<SessionItem>().Where(n => n.EventID == eventId && n.RoomLocation == areaName).ToListAsync();
        }

        //SpeakerItem getters
        public async Task<SpeakerItem> GetSpeakerItemAsync(Guid speakerId)
        {
            return await database.Table<SpeakerItem>().Where(n => n.Id == speakerId).FirstOrDefaultAsync();
        }

        public async Task<bool> SpeakerExistsAsync(Guid id)
        {
            return await database.Table<SpeakerItem>().Where(s => s.Id == id).FirstOrDefaultAsync() != null;
        }

        public async Task<List<SpeakerItem>> GetSpeakersForSectionAsync(Guid id)
        {
            return await database.Table<SpeakerItem>().Where(n => n.SectionID == id).OrderBy(n => n.DisplayName).ToListAsync();
        }
        
        //ContentListItem getters
        public async Task<List<ContentListItem>> GetContentListItemsForSectionAsync(Guid id)
        {
            return await database.Table<ContentListItem>().Where(n => n.SectionID == id).OrderBy(n => n.SortOrder).ToListAsync();
        }

        public async Task<ContentListItem> GetContentListItemAsync(Guid id)
        {
            return await database.Table<ContentListItem>().Where(n => n.Id == id).FirstOrDefaultAsync();
        }

        // ExhibitorItem getters
        public async Task<List<ExhibitorItem>> GetExhibitorsForSectionAsync (Guid id)
        {
            return await database.Table<ExhibitorItem>().Where(e => e.SectionID == id).OrderBy(n => n.SortOrder).ToListAsync();
        }

        public async Task<ExhibitorItem> GetExhibitorItemAsync(Guid id)
        {
            return await database.Table<ExhibitorItem>().Where(n => n.Id == id).FirstOrDefaultAsync();
        }
        
        public async Task<List<ExhibitorItem>> GetExhibitorsForMapAreaAsync(Guid? eventId, string areaName)
        {
            // Exhibitors are tied to a map area by a BoothNumber equal to the area name within the
            // same event.
            return await database.Table<ExhibitorItem>().Where(e => (e.EventID == eventId && e.BoothNumber == areaName)).ToListAsync();
        }

        //ItemAttachment getters
        public async Task<ItemAttachment> GetAttachmentByIdAsync (Guid id)
        {
            return await database.Table<ItemAttachment>().Where(n => n.Id == id).FirstOrDefaultAsync();
        }

        public async Task<List<ItemAttachment>> GetAttachmentsForLinkIdAsync(Guid linkId)
        {
            return await database.Table<ItemAttachment>().Where(n => n.LinkID == linkId).ToListAsync();
        }

        //SessionSpeakerLink getters
        public async Task<List<SessionSpeakerLink>> GetSpeakerLinksForSessionIdAsync (Guid sessionId)
        {
            // Returns link rows, not speakers, in link SortOrder; each SpeakerID still has to be
            // looked up.
            return await database.Table<SessionSpeakerLink>().Where(n => n.SessionID == sessionId).OrderBy(n => n.SortOrder).ToListAsync();
        }

        public async Task<List<SessionSpeakerLink>> GetSessionLinksForSpeakerIdAsync (Guid speakerId)
        {
            return await database.Table<SessionSpeakerLink>().Where(n => n.SpeakerID == speakerId).OrderBy(n => n.SortOrder).ToListAsync();
        }

        //Map Getters
        public async Task<List<MapItem>> GetMapsForSectionAsync (Guid sectionId)
        {
            return await database.Table<MapItem>().Where(n => n.SectionID == sectionId).OrderBy(n => n.SortOrder).ToListAsync();
        }
        
        public async Task<MapItem> GetMapByIdAsync (Guid id)
        {
            return await database.Table<MapItem>().Where(n => n.Id == id).FirstOrDefaultAsync();
        }

        //MapArea Getters
        public async Task<List<MapArea>> GetMapAreasForMapIdAsync (Guid id)
        {
            // An area is kept only when some session's RoomLocation or exhibitor's BoothNumber in
            // its event equals its Name; e.g. area "A12" with one exhibitor in booth A12 and no
            // sessions stays, an area named by neither is dropped.
            var mapAreas = await database.Table<MapArea>().Where(n => n.MapID == id).ToListAsync();
            var relevantMapAreas = new List<MapArea>();
            // Each area costs two further queries, awaited one after another, so n areas mean 1 +
            // 2n queries in all.
            foreach (var ma in mapAreas)
            {
                var sessions = await GetSessionsForMapAreaAsync(ma.EventID, ma.Name);
                var exhibitors = await GetExhibitorsForMapAreaAsync(ma.EventID, ma.Name);
                if(sessions.Count > 0 || exhibitors.Count > 0)
                {
                    relevantMapAreas.Add(ma);
                }
            }
            return relevantMapAreas;
        }

        public async Task<MapArea> GetMapAreaByIdAsync (Guid id)
        {
            return await database.Table<MapArea>().Where(n => n.Id == id).FirstOrDefaultAsync();
        }
        
    }
}
