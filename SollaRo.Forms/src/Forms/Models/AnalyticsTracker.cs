/*
 * Reports user actions to App Center Analytics as named events with string properties. Each public
 * method builds a dictionary of identifiers and display text for one kind of item and passes it to
 * TrackEvent, which sends it and drops any exception from the send. Most selection methods first
 * load the item's event from App.Database to add its long name. Because they are async void, the
 * caller carries on before the lookup finishes and cannot await the send. The map, map area and
 * banner ad methods look the event up only when the item has an event ID, while the event and
 * splash screen methods use only the item's own fields.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace SollaRo.Forms.Models
{
	public class AnalyticsTracker
	{
		/// <summary>
		/// Every public method sends through here; an exception thrown by Analytics.TrackEvent is
		/// caught and dropped, so a failed send never reaches the public methods or their callers.
		/// </summary>
		static void TrackEvent(string name, Dictionary<string, string> dict)
		{
			try
			{
				Analytics.TrackEvent(name, dict);
			}
			catch(Exception) {}
		}

		/// <summary>
		/// Records which URL was opened within the given event; the EventID property comes from the
		/// loaded event record rather than from the argument.
		/// </summary>
		public static async void TrackSelectedURL(Guid eventId, string url)
		{
			var currentEvent = await App.Database.GetEventAsync(eventId);
			string eventName = "URL";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("EventID", currentEvent.Id.ToString());
			trackDictionary.Add("Event", currentEvent.LongName);
			trackDictionary.Add("Url", url);

			TrackEvent(eventName, trackDictionary);
		}

		/// <summary>
		/// The SessionItem, SpeakerItem, AttendeeItem and SectionItem overloads send the ID of the
		/// loaded event record, while the content list and exhibitor overloads send the item's own
		/// EventID.
		/// </summary>
		public static async void TrackSelectedItem(SessionItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			string eventName = "Session";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("Title", item.Title);
			trackDictionary.Add("EventID", currentEvent.Id.ToString());
			trackDictionary.Add("Event", currentEvent.LongName);

			TrackEvent(eventName, trackDictionary);
		}

		public static async void TrackSelectedItem(SpeakerItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			string eventName = "Speaker";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("DisplayName", item.DisplayName);
			trackDictionary.Add("EventID", currentEvent.Id.ToString());
			trackDictionary.Add("Event", currentEvent.LongName);

			TrackEvent(eventName, trackDictionary);
		}

		public static async void TrackSelectedItem(AttendeeItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			string eventName = "Attendee";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("DisplayName", item.DisplayName);
			trackDictionary.Add("EventID", currentEvent.Id.ToString());
			trackDictionary.Add("Event", currentEvent.LongName);

			TrackEvent(eventName, trackDictionary);
		}

		public static async void TrackSelectedItem(ContentListItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			string eventName = "Content List Item";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("Title", item.Title);
			trackDictionary.Add("EventID", item.EventID.ToString());
			trackDictionary.Add("Event", currentEvent.LongName);

			TrackEvent(eventName, trackDictionary);
		}

		public static async void TrackSelectedItem(ExhibitorItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			string eventName = "Exhibitor";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("Name", item.Name);
			trackDictionary.Add("EventID", item.EventID.ToString());
			trackDictionary.Add("Event", currentEvent.LongName);

			TrackEvent(eventName, trackDictionary);
		}

		public static async void TrackSelectedItem(MapItem item)
		{
			// EventID is nullable here; with no ID the database is not queried and the Event
			// property is sent as null.
			var currentEvent = item.EventID.HasValue ? await App.Database.GetEventAsync(item.EventID.Value) : null;
			string eventName = "Map";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("Name", item.Name);
			// ToString on an empty nullable returns an empty string instead of throwing, so maps
			// without an event still produce a payload.
			trackDictionary.Add("EventID", item.EventID.ToString());
			trackDictionary.Add("Event", currentEvent?.LongName);

			TrackEvent(eventName, trackDictionary);
		}

		public static async void TrackSelectedItem(MapArea item)
		{
			var currentEvent = item.EventID.HasValue ? await App.Database.GetEventAsync(item.EventID.Value) : null;
			string eventName = "Map Area";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("Name", item.Name);
			trackDictionary.Add("EventID", item.EventID.ToString());
			trackDictionary.Add("Event", currentEvent?.LongName);

			TrackEvent(eventName, trackDictionary);
		}

		public static async void TrackSelectedItem(SectionItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			string eventName = "Section";

			var trackDictionary = new Dictionary<string, string>();

			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("Name", item.Name);
			trackDictionary.Add("SectionType", item.SectionType);
			trackDictionary.Add("EventID", currentEvent.Id.ToString());
			trackDictionary.Add("Event", currentEvent.LongName);

			TrackEvent(eventName, trackDictionary);
		}

		public static async void TrackBannerAdTap(BannerAd item)
		{
			// Uses the same optional-event lookup as the map methods; DestinationURL is sent as
			// stored, so the property records where the tap led.
			var currentEvent = item.EventID.HasValue ? await App.Database.GetEventAsync(item.EventID.Value) : null;
			string eventName = "Banner Ad";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("Name", item.Name.ToString());
			trackDictionary.Add("DestinationURL", item.DestinationURL);
			trackDictionary.Add("EventID", item.EventID.ToString());
			trackDictionary.Add("Event", currentEvent?.LongName);

			TrackEvent(eventName, trackDictionary);
		}

		/// <summary>
		/// Sends the same Id and LongName payload as TrackEventLoaded under a different event name,
		/// so the two actions stay separate in the analytics data.
		/// </summary>
		public static void TrackEventSelected(EventItem item)
		{
			string eventName = "Event Selected";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("Name", item.LongName);

			TrackEvent(eventName, trackDictionary);
		}

		public static void TrackSplashScreen(SplashScreenItem item)
		{
			// Only this method accepts a null item, and in that case it returns without sending
			// anything.
			if (item == null) return;

			string eventName = "Splash Screen";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("Name", item.Name);
			trackDictionary.Add("EventID", item.EventID.ToString());

			TrackEvent(eventName, trackDictionary);
		}

		public static void TrackEventLoaded(EventItem item)
		{
			string eventName = "Event Loaded";

			var trackDictionary = new Dictionary<string, string>();
			trackDictionary.Add("Id", item.Id.ToString());
			trackDictionary.Add("Name", item.LongName);

			TrackEvent(eventName, trackDictionary);
		}
	}
}
