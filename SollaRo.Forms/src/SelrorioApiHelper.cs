/*
 * Client for the events REST API: each public method builds a URL from the base address plus path
 * segments, GETs it with one shared HttpClient and deserializes the JSON body with Json.NET into
 * the model types of this namespace. The base URL and handler are fixed at construction, and by
 * default requests pass through CustomDelegatingHandler. No method lets a network or parse error
 * escape: each catches every exception and returns a fallback, such as an empty list, a new empty
 * object, null, the local build number or "Unknown". Most list calls take a lastUpdate string
 * placed in the path unchanged.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SollaRo.Forms.Models;
using Xamarin.Forms;

namespace SollaRo
{
    public class SelrorioApiHelper
    {
        /// <summary>
        /// Prefix joined to every path by plain string concatenation.
        /// </summary>
        string ApiBaseUrl;
        /// <summary>
        /// One client per helper, created in the constructor and reused by every call.
        /// </summary>
        HttpClient client;

        /// <summary>
        /// A null apiBase selects AppSettings.API_BASE_URL, while an empty string is kept as given.
        /// A non-null handler replaces CustomDelegatingHandler entirely, so its requests get only
        /// what that handler adds.
        /// </summary>
        public SelrorioApiHelper(string apiBase = null, HttpMessageHandler handler = null)
        {
            ApiBaseUrl = apiBase == null ? AppSettings.API_BASE_URL : apiBase;
            if (handler == null)
            {
                SharedConstructor();
            }
            else
            {
              
                this.client = new HttpClient(handler);
            }
            
      
        }

        /// <summary>
        /// Default client path, with CustomDelegatingHandler wrapped around each request.
        /// </summary>
        void SharedConstructor()
        {
            this.client = new HttpClient(new SollaRo.Forms.Data.CustomDelegatingHandler());
        }

        /// <summary>
        /// GETs /AppSettings/BuildNumber/{AppID} and returns the server's number, e.g. 2 against a
        /// local AppBuildNumber of 1.
        /// </summary>
        public async Task<int> GetLatestBuildNumber()
        {
            try
            {
                var appID = AppSettings.AppID;
                var response = JsonConvert.DeserializeObject<AppSettingsBuildResponse>
                    (await client.GetStringAsync(ApiBaseUrl + "/AppSettings/BuildNumber/" + appID));
                // A JSON null body also falls through to the local build number.
                if (response != null) return response.BuildNumber;
            }
            catch (Exception ex)
            {

            }
            // On failure the result is the app's own build number, so no update is signalled.
            return AppSettings.AppBuildNumber;

        }

        /// <summary>
        /// On failure or a JSON null body the result is "Unknown", but a reply whose AppName is
        /// null returns null.
        /// </summary>
        public async Task<string> GetAppNameAsync(Guid id)
        {
            try
            {


                var response = JsonConvert.DeserializeObject<AppSettingsAppNameResponse>
                   (await client.GetStringAsync(ApiBaseUrl + "/AppSettings/AppName/" + id));
                if (response != null) return response.AppName;

            }
            catch (Exception ex)
            {
            }
            return "Unknown";
        }

        /// <summary>
        /// Resolves the event id, then the lastUpdate marker, then fetches the event's content for
        /// that marker; it reads the stored marker but never writes a new one.
        /// </summary>
        public async Task<FullEventContent> GetEventContent(Guid? eventId, string lastUpdate = null)
        {
            try
            {
                string strEventId;
                // Without an explicit id, the stored current event id is used.
                if (eventId.HasValue == false)
                {
                    strEventId = SollaRo.Forms.App.StorageManager.StringForKey(SollaRo.Forms.Models.AppConstants.kCurrentEventId);
                }
                else
                {
                    strEventId = eventId.Value.ToString();
                   
                }

                // No event to load: returns empty content without sending a request.
                if (strEventId == null)
                {
                    return new FullEventContent();
                }

                // The marker is kept per event under LastUpdate_EventContent followed by the id
                // string, so each event has its own.
                if (lastUpdate == null)
                {
                    lastUpdate = SollaRo.Forms.App.StorageManager.StringForKey(SollaRo.Forms.Models.AppConstants.LastUpdate_EventContent + strEventId);
                }

                // Ensures the path always ends in a segment, e.g. /Events/FullContent/{id}/0.
                if (lastUpdate == null)
                {
                    lastUpdate = "0";
                }


                // A JSON null body returns null here; an empty FullEventContent comes only from a
                // caught exception or a missing id.
                var item = JsonConvert.DeserializeObject<FullEventContent>
                    (await client.GetStringAsync(ApiBaseUrl + "/Events/FullContent/" + strEventId + "/" + lastUpdate));
                 


                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }

            return new FullEventContent();
        }

        /// <summary>
        /// The query is escaped, e.g. "tech week" becomes tech%20week; a null query throws inside
        /// the try and yields an empty list.
        /// </summary>
        public async Task<List<EventItem>> SearchEventsAsync(string query)
        {
            try
            {


                var item = JsonConvert.DeserializeObject<List<EventItem>>
                   (await client.GetStringAsync(ApiBaseUrl + "/Events/SearchEvents/" + AppSettings.AppID + "/" + Uri.EscapeDataString(query)));

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }

            return new List<EventItem>();
        }

        /// <summary>
        /// Uses GetAsync and reads the body whatever the status code, where GetStringAsync would
        /// throw on a non-success status; an empty list results when the request fails or the body
        /// does not parse as a list.
        /// </summary>
        public async Task<List<EventItem>> GetSimpleEventsAsync()
        {

            try
            {

                var item = JsonConvert.DeserializeObject<List<EventItem>>
                    (await (await client.GetAsync(ApiBaseUrl + "/simpleevents/" + AppSettings.AppID)).Content.ReadAsStringAsync());

              

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }

            return new List<EventItem>();
        }

        /// <summary>
        /// A null lastUpdate leaves an empty final segment, e.g. /Events/{id}/. Returns null on
        /// failure, unlike the list calls.
        /// </summary>
        public async Task<EventItem> GetFullEventAsync(Guid eventId, string lastUpdate)
        {
            try
            {


                var item = JsonConvert.DeserializeObject<EventItem>
                    (await client.GetStringAsync(ApiBaseUrl + "/Events/" + eventId + "/" + lastUpdate));

              

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Path is /Maps/{sectionId}/{lastUpdate}; errors give an empty list and are not passed to
        /// Log.
        /// </summary>
        public async Task<List<MapItem>> GetMapsForSectionAsync(Guid sectionId, string lastUpdate)
        {
            try
            {
                var item = JsonConvert.DeserializeObject<List<MapItem>>
                    (await client.GetStringAsync(ApiBaseUrl + "/Maps/" + sectionId + "/" + lastUpdate));

                return item;
            }
            catch (Exception ex)
            {
              
            }

            return new List<MapItem>();
        }

        /// <summary>
        /// The extra MapAreas segment selects the areas of one map; errors are not logged.
        /// </summary>
        public async Task<List<MapArea>> GetMapAreasForMapAsync(Guid mapId, string lastUpdate)
        {
            try
            {
                var item = JsonConvert.DeserializeObject<List<MapArea>>
                    (await client.GetStringAsync(ApiBaseUrl + "/Maps/MapAreas/" + mapId + "/" + lastUpdate));

           

                return item;
            }
            catch (Exception ex)
            {

            }

            return new List<MapArea>();
        }

        /// <summary>
        /// Sections of one event changed since lastUpdate; empty list on failure.
        /// </summary>
        public async Task<List<SectionItem>> GetSectionsForEventAsync(Guid eventId, string lastUpdate)
        {
            try
            {
                var item = JsonConvert.DeserializeObject<List<SectionItem>>
                    (await client.GetStringAsync(ApiBaseUrl + "/Sections/" + eventId + "/" + lastUpdate));

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }
            return new List<SectionItem>();
        }

        /// <summary>
        /// Uses SimpleSpeakers for the list; the fuller per-speaker data comes from
        /// GetSpeakerDescriptionAsync.
        /// </summary>
        public async Task<List<SpeakerItem>> GetSpeakersForSectionAsync(Guid sectionId, string lastUpdate)
        {
            try
            {
                var item = JsonConvert.DeserializeObject<List<SpeakerItem>>
                    (await client.GetStringAsync(ApiBaseUrl + "/SimpleSpeakers/" + sectionId + "/" + lastUpdate));

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }

            return new List<SpeakerItem>();
        }
        /// <summary>
        /// One speaker with attachments and sessions from /Speakers/{id}; null on failure, not
        /// logged.
        /// </summary>
        public async Task<SpeakerDto> GetSpeakerDescriptionAsync(Guid speakerId)
        {
            try
            {
                var item = JsonConvert.DeserializeObject<SpeakerDto>
                    (await client.GetStringAsync(ApiBaseUrl + "/Speakers/" + speakerId.ToString()));
             

                return item;
            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Description, attachments and speakers for one session; null on failure.
        /// </summary>
        public async Task<SessionItemDescriptionDto> GetSessionDescription(Guid sessionId)
        {
            try
            {
                var item = JsonConvert.DeserializeObject<SessionItemDescriptionDto>
                    (await client.GetStringAsync(ApiBaseUrl + "/SessionDescription/" + sessionId.ToString()));
             

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Sessions of one section from /Sessions/{sectionId}/{lastUpdate}.
        /// </summary>
        public async Task<List<SessionItem>> GetSessionsForSectionAsync(Guid sectionId, string lastUpdate)
        {
            try
            {
                var item = JsonConvert.DeserializeObject<List<SessionItem>>
                    (await client.GetStringAsync(ApiBaseUrl + "/Sessions/" + sectionId + "/" + lastUpdate));

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }


            return new List<SessionItem>();
        }


        /// <summary>
        /// Full exhibitor description and attachments by id; null on failure, not logged.
        /// </summary>
        public async Task<ExhibitorDescriptionDto> GetExhibitorDescriptionAsync(Guid id)
        {


            try
            {
                var item = JsonConvert.DeserializeObject<ExhibitorDescriptionDto>
                    (await client.GetStringAsync(ApiBaseUrl + "/Exhibitors/" + id));
               

                return item;
            }
            catch (Exception ex)
            {

            }

            return null;
        }


        /// <summary>
        /// List form via SimpleExhibitors; descriptions come from GetExhibitorDescriptionAsync.
        /// </summary>
        public async Task<List<ExhibitorItem>> GetExhibitorsForSectionAsync(Guid sectionId, string lastUpdate)
        {
            try
            {
                var item = JsonConvert.DeserializeObject<List<ExhibitorItem>>
                    (await client.GetStringAsync(ApiBaseUrl + "/SimpleExhibitors/" + sectionId + "/" + lastUpdate));

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }
            return new List<ExhibitorItem>();
        }


        /// <summary>
        /// Attendees of one section; empty list on failure.
        /// </summary>
        public async Task<List<AttendeeItem>> GetAttendeesForSectionAsync(Guid sectionId, string lastUpdate)
        {
            try
            {
                    var item = JsonConvert.DeserializeObject<List<AttendeeItem>>
                        (await client.GetStringAsync(ApiBaseUrl + "/Attendees/" + sectionId + "/" + lastUpdate));

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }
            return new List<AttendeeItem>();
        }


        /// <summary>
        /// List form via SimpleContentListItems.
        /// </summary>
        public async Task<List<ContentListItem>> GetContentListItemsForSectionAsync(Guid sectionId, string lastUpdate)
        {
            try
            {
                var item = JsonConvert.DeserializeObject<List<ContentListItem>>
                    (await client.GetStringAsync(ApiBaseUrl + "/SimpleContentListItems/" + sectionId + "/" + lastUpdate));

              

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }
            return new List<ContentListItem>();
        }

        /// <summary>
        /// Fetches the whole item by id and returns it as a ContentListItem; null on failure, not
        /// logged.
        /// </summary>
        public async Task<ContentListItem> GetContentListItemDescriptionAsync(Guid id)
        {

            try
            {
                var item = JsonConvert.DeserializeObject<ContentListItem>
                    (await client.GetStringAsync(ApiBaseUrl + "/ContentListItems/" + id));
               

                return item;
            }
            catch (Exception ex)
            {

            }

            return null;
        }

        /// <summary>
        /// Adds a resolution segment after lastUpdate, giving
        /// /SplashScreens/{eventId}/{lastUpdate}/{resolution}.
        /// </summary>
        public async Task<List<SplashScreenItem>> GetSplashScreensForEventAsync(Guid eventId, string lastUpdate)
        {
            try
            {
                string resolution;
                // Phones ask for "iphone_medium"; every other idiom, tablet or desktop alike, gets
                // "ipad_medium".
                if (Device.Idiom == TargetIdiom.Phone)
                {
                    resolution = "iphone_medium";
                }
                else
                {
                    resolution = "ipad_medium";
                }

                var item = JsonConvert.DeserializeObject<List<SplashScreenItem>>
                    (await client.GetStringAsync(ApiBaseUrl + "/SplashScreens/" + eventId + "/" + lastUpdate + "/" + resolution));

                return item;
            }
            catch (Exception ex)
            {
                Log("Error: " + ex.Message);
            }

            return new List<SplashScreenItem>();
        }

    private void Log(string message)
        {
        }

    }
}
