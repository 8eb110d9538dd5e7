/*
 * Shared string keys for values kept in app storage. kCurrentEventId names the entry holding the
 * selected event's ID, which ItemHtmlParser.UpdateLinks reads through App.StorageManager and
 * parses as a Guid. The LastUpdate_ values are prefixes ending in an underscore, one for each kind
 * of downloaded data. They are grouped by whether their names refer to an event or to a section.
 */
namespace SollaRo.Forms.Models
{
	public class AppConstants
	{
		public AppConstants()
		{
		}

		public static readonly string kCurrentEventId = "kCurrentEventId";

		public static readonly string LastUpdate_BannerAdsForEvent = "BannerAdsLastUpdate_";
		public static readonly string LastUpdate_EventContent = "EventContentLastUpdate_";
		public static readonly string LastUpdate_FullEvent = "FullEventLastUpdate_";
		public static readonly string LastUpdate_SectionsForEvent = "SectionsForEventLastUpdate_";
		public static readonly string LastUpdate_SplashScreensForEvent = "SplashScreensForEventLastUpdate_";

		/// <summary>
		/// Prefixes for lists kept per section rather than per event.
		/// </summary>
		public static readonly string LastUpdate_ContentListItemsForSection = "ContentListItemsForSectionLastUpdate_";
		public static readonly string LastUpdate_AttendeesForSection = "AttendeesForSectionLastUpdate_";
		public static readonly string LastUpdate_SpeakersForSection = "SpeakersForSectionLastUpdate_";
		public static readonly string LastUpdate_ExhibitorsForSection = "ExhibitorsForSectionLastUpdate_";
		public static readonly string LastUpdate_MapsForSection = "MapsForSectionLastUpdate_";
		public static readonly string LastUpdate_SessionsForSection = "SessionsForSectionLastUpdate_";
		public static readonly string LastUpdate_MapAreasForSection = "MapAreasForSectionLastUpdate_";

		public static readonly string LastUpdate_AttachmentsForEvent = "AttachmentsForEventLastUpdate_";
		public static readonly string LastUpdate_SessionSpeakerLinksForEvent = "SessionSpeakerLinksForEventLastUpdate_";
	}
}
