/*
 * Gives each stored model type a pair of async write operations over the shared connection opened
 * in the constructor: a save that inserts or overwrites a row, and a delete that removes one. Each
 * method passes its item straight to the connection and returns the affected row count, so a
 * caller can test the result for 0. The constructor must have created the matching table first,
 * and it does so for every type used here.
 */
using System;
using System.Threading.Tasks;

namespace SollaRo.Forms.Models
{
	public partial class SelrorioDatabase
	{
		// EventItem Setters
        public async Task<int> SaveEventAsync(EventItem item)
        {
            // This is INSERT OR REPLACE: if a row with the same primary key or another unique
            // value exists, it is overwritten; otherwise a new row is added.
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteEventAsync(EventItem item)
        {
            // The delete matches on the item's primary key only, so the object's other field
            // values don't matter, and the result is 0 when no row has that key.
            return await database.DeleteAsync(item);
        }

        // BannerAd Setters
        public async Task<int> SaveBannerAdAsync(BannerAd item)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteBannerAdAsync(BannerAd item)
        {
            return await database.DeleteAsync(item);
        }
        
        // SplashScreenItem Setters
        public async Task<int> SaveSplashScreen(SplashScreenItem item)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        /// <summary>
        /// Only the row matching this item's primary key is removed; no filtering by event happens
        /// in this method.
        /// </summary>
        public async Task<int> DeleteSplashScreenForEventAsync(SplashScreenItem item)
        {
            return await database.DeleteAsync(item);
        }

        // Section Item setters
        public async Task<int> SaveSectionItem(SectionItem item)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteSectionItem(SectionItem item)
        {
            return await database.DeleteAsync(item);
        }

        // Attendee Item Setters
        public async Task<int> SaveAttendeeItem(AttendeeItem item)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteAttendeeItem(AttendeeItem item)
        {
            return await database.DeleteAsync(item);
        }

        //SessionItem Setter
        public async Task<int> SaveSessionItem(SessionItem item)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteSessionItem(SessionItem item)
        {
            return await database.DeleteAsync(item);
        }

        //Speaker Setters
        public async Task<int> SaveSpeakerItem(SpeakerItem item)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteSpeakerItem(SpeakerItem item)
        {
            return await database.DeleteAsync(item);
        }

        public async Task<int> SaveContentListItem(ContentListItem item)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteContentListItem(ContentListItem item)
        {
            return await database.DeleteAsync(item);
        }

        // ExhibitorItem Setters
        public async Task<int> SaveExhibitorItem(ExhibitorItem item)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteExhibitorItem(ExhibitorItem item)
        {
            return await database.DeleteAsync(item);
        }

        //ItemAttachment Setters
        public async Task<int> SaveItemAttachment (ItemAttachment item)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteItemAttachmentAsync(ItemAttachment item)
        {
            return await database.DeleteAsync(item);
        }

        // SessionSpeakerLink Setters
        public async Task<int> SaveSessionSpeakerLink(SessionSpeakerLink item)
        {
            // Replacing works only against a primary key or unique column on the link type;
            // without one, SQLite's INSERT OR REPLACE adds a new row on each call.
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteSessionSpeakerLink(SessionSpeakerLink item)
        {
            return await database.DeleteAsync(item);
        }

        // Map Setters
        public async Task<int> SaveMapAsync(MapItem item)
        {
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteMapAsync(MapItem item)
        {
            return await database.DeleteAsync(item);
        }

        //MapArea Setters
        public async Task<int> SaveMapAreaAsync(MapArea item)
        {
            // A map area is written on its own; none of these methods cascades, so saving or
            // deleting a MapItem leaves its MapArea rows untouched.
            return await database.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteMapAreaAsync(MapArea item)
        {
            return await database.DeleteAsync(item);
        }

    }
}
