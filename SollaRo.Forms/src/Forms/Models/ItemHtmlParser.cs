/*
 * Builds the HTML shown on item detail pages. Each Get...HtmlAsync method loads the item's event
 * and takes that event's custom details template, or falls back to a default template embedded in
 * the assembly. It then fills any list placeholder such as {#SessionList#} or {#AttachmentList#}
 * with markup built from database lookups. ParseHtml then swaps a marked block for inline jQuery,
 * Bootstrap and the current event's CSS and script. Finally it replaces each remaining {#Field#}
 * or {#Field:format#} tag with the matching value taken from the item.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using System.Globalization;

namespace SollaRo.Forms.Models
{
    public class ItemHtmlParser
    {
		/// <summary>
		/// Assembly holding the embedded templates, scripts and styles that ReadTextForResource
		/// reads.
		/// </summary>
		private static Assembly assembly = typeof(ItemHtmlParser).GetTypeInfo().Assembly;
		/// <summary>
		/// Resource names are this prefix, a dot, and the file path with dots between folders, as
		/// in the bootstrap.css.bootstrap.min.css lookup below.
		/// </summary>
		static string htmlTemplatesFolder = "SollaRo.Forms.HtmlTemplates";

        public ItemHtmlParser()
        {

        }

		//convenience methods

		public async Task<string> GetExhibitorHtmlAsync(ExhibitorItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			// A null or empty custom template on the event counts as absent and selects the
			// embedded default.
			var html = !string.IsNullOrEmpty(currentEvent.ExhibitorDetailsHTML) ? currentEvent.ExhibitorDetailsHTML : ReadTextForResource(htmlTemplatesFolder + ".DefaultExhibitorItem.html");

			//handle attachment list
			if (html.Contains("{#AttachmentList#}"))
			{
				// The database is queried only when the template contains the placeholder, so
				// templates without it cost no lookup.
				var attachments = await App.Database.GetAttachmentsForLinkIdAsync(item.Id);

				var attachmentsHtml = "<div class=\"AttachmentList\"><ul>";

				foreach (var attachment in attachments)
				{
					// Both the URL and the title are encoded, because one lands inside an
					// attribute and the other in element text.
					attachmentsHtml += "<li><a href=\"" + HtmlEncode(attachment.ItemURL) + "\">" + HtmlEncode(attachment.Title) + "</a></li>";
				}

				attachmentsHtml += "</ul></div>";
				// This is filled in before ParseHtml runs, because ParseHtml blanks any {#...#}
				// tag whose name is not a key of the item's dictionary and would erase the
				// placeholder.
				html = html.Replace("{#AttachmentList#}", attachmentsHtml);
			}

			//default parsing
			html = await ParseHtml(html, item);

			return html;
		}

		public async Task<string> GetSpeakerHtmlAsync(SpeakerItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			var html = !string.IsNullOrEmpty(currentEvent.SpeakerDetailsHTML) ? currentEvent.SpeakerDetailsHTML : ReadTextForResource(htmlTemplatesFolder + ".DefaultSpeakerItem.html");

			//handle session list
			if(html.Contains("{#SessionList#}"))
			{
				// Sessions are reached through link records: each link's SessionID is looked up
				// one at a time, in link order.
				var speakerLinks = await App.Database.GetSessionLinksForSpeakerIdAsync(item.Id);

				var sessions = new List<SessionItem>();

				foreach(var link in speakerLinks)
				{
					var session = await App.Database.GetSessionItemAsync(link.SessionID);
					// A link that points at a missing session is skipped rather than listed.
					if (session != null) sessions.Add(session);
				}

				var sessionsHtml = "<div class=\"SessionList\"><ul>";

				foreach (var session in sessions)
				{
					DateTime start, end;
					string timeString = "";
					// A time line appears only when both start and end parse in the exact
					// yyyy-MM-ddTHH:mm:ss pattern; otherwise the entry gets an empty time
					// paragraph. The start shows weekday, month, day and 12-hour time, the end
					// only the time, both in the current culture.
					if (DateTime.TryParseExact(session.StartDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture,
												  DateTimeStyles.AssumeLocal, out start) &&
						DateTime.TryParseExact(session.EndDateTime, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture,
												  DateTimeStyles.AssumeLocal, out end))
					{
						timeString = start.ToString("dddd, MMMM d, h:mm tt") + " - " + end.ToString("h:mm tt");
					}

					// The anchor targets a linkback scheme URL carrying the session ID and wraps
					// title, room and time paragraphs.
					sessionsHtml += "<li><a href=\"linkback://session/" + HtmlEncode(Convert.ToString(session.Id)) + "\"><p class=\"session-title\">" + HtmlEncode(session.Title) + "</p><p class=\"session-location\">" + HtmlEncode(session.RoomLocation) + "</p><p class=\"session-time\">" + HtmlEncode(timeString) + "</p></a></li>";
				}

				sessionsHtml += "</ul></div>";
				html = html.Replace("{#SessionList#}", sessionsHtml);
			}

			//handle attachment list
			if (html.Contains("{#AttachmentList#}"))
			{
				var attachments = await App.Database.GetAttachmentsForLinkIdAsync(item.Id);

				var attachmentsHtml = "<div class=\"AttachmentList\"><ul>";

				foreach (var attachment in attachments)
				{
					attachmentsHtml += "<li><a href=\"" + HtmlEncode(attachment.ItemURL) + "\">"+HtmlEncode(attachment.Title)+"</a></li>";
				}

				attachmentsHtml += "</ul></div>";
				html = html.Replace("{#AttachmentList#}", attachmentsHtml);
			}

			//default parsing
			html = await ParseHtml(html, item);

			return html;
		}

		public async Task<string> GetAttendeeItemHtmlAsync(AttendeeItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			var html = !string.IsNullOrEmpty(currentEvent.AttendeeDetailsHTML) ? currentEvent.AttendeeDetailsHTML : ReadTextForResource(htmlTemplatesFolder + ".DefaultAttendeeItem.html");

			return await ParseHtml(html, item);
		}

		public async Task<string> GetContentListItemHtmlAsync(ContentListItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			var html = !string.IsNullOrEmpty(currentEvent.ContentListItemDetailsHTML) ? currentEvent.ContentListItemDetailsHTML : ReadTextForResource(htmlTemplatesFolder + ".DefaultContentListItem.html");

			return await ParseHtml(html, item);
		}

		public async Task<string> GetSessionItemHtmlAsync(SessionItem item)
		{
			var currentEvent = await App.Database.GetEventAsync(item.EventID);
			var html = !string.IsNullOrEmpty(currentEvent.SessionDetailsHTML) ? currentEvent.SessionDetailsHTML : ReadTextForResource(htmlTemplatesFolder + ".DefaultSessionItem.html");

			//handle speaker list
			if (html.Contains("{#SpeakerList#}"))
			{
				// Works like the session list in GetSpeakerHtmlAsync: it takes the speaker links
				// for this session, looks each one up separately and skips missing speakers.
				var speakerLinks = await App.Database.GetSpeakerLinksForSessionIdAsync(item.Id);

				var speakers = new List<SpeakerItem>();

				foreach (var link in speakerLinks)
				{
					var speaker = await App.Database.GetSpeakerItemAsync(link.SpeakerID);
					if (speaker != null) speakers.Add(speaker);
				}

				var speakersHtml = "<div class=\"SpeakerList\"><ul>";

				foreach (var speaker in speakers)
				{
					// The image URL also goes through HtmlEncode because it sits in the src
					// attribute.
					speakersHtml += "<li><a href=\"linkback://speaker/" + HtmlEncode(speaker.Id.ToString()) + "\"><img class=\"speaker-image\" src=\"" + HtmlEncode(speaker.ImageURL) + "\"/><p class=\"speaker-name\">" + HtmlEncode(speaker.DisplayName) + "</p><p class=\"speaker-title\">" + HtmlEncode(speaker.Title) + "</p><p class=\"speaker-company\">" + HtmlEncode(speaker.Company) + "</p></a></li>";
				}

				speakersHtml += "</ul></div>";
				html = html.Replace("{#SpeakerList#}", speakersHtml);
			}

			//handle attachment list
			if (html.Contains("{#AttachmentList#}"))
			{
				var attachments = await App.Database.GetAttachmentsForLinkIdAsync(item.Id);

				var attachmentsHtml = "<div class=\"AttachmentList\"><ul>";

				foreach (var attachment in attachments)
				{
					attachmentsHtml += "<li><a href=\"" + HtmlEncode(attachment.ItemURL) + "\">" + HtmlEncode(attachment.Title) + "</a></li>";
				}

				attachmentsHtml += "</ul></div>";
				html = html.Replace("{#AttachmentList#}", attachmentsHtml);
			}

			//default parsing
			html = await ParseHtml(html, item);

			return html;
		}

        //main method
        public static async Task<string> UpdateLinks(string html)
        {
			// CSS and script come from the event stored under kCurrentEventId, not from the item's
			// own event; the stored value must parse as a Guid or Guid.Parse throws.
			var currentEvent = await App.Database.GetEventAsync(Guid.Parse(App.StorageManager.StringForKey(AppConstants.kCurrentEventId)));

			var scriptsFolder = Path.Combine("file://", App.DocumentsDirectoryPath, Constants.URL.kFolderNameHtmlScripts);
			if (!String.IsNullOrEmpty(App.TestScriptsFolder)) scriptsFolder = new Uri(App.TestScriptsFolder).AbsoluteUri;

			var jQueryFile = new Uri(Path.Combine(scriptsFolder, Constants.URL.kFileNameJQuery)).AbsoluteUri;
			var bootstrapJsFile = new Uri(Path.Combine(scriptsFolder, Constants.URL.kFileNameBootstrapJs)).AbsoluteUri;
			var bootstrapCssFile = new Uri(Path.Combine(scriptsFolder, Constants.URL.kFileNameBootstrapCss)).AbsoluteUri;
			var bootstrapThemeFile = new Uri(Path.Combine(scriptsFolder, Constants.URL.kFileNameBootstrapCssTheme)).AbsoluteUri;

			// Embedded copies of the libraries, read on every call and inlined below.
			var jquery = ReadTextForResource(htmlTemplatesFolder + ".jquery.min.js");
			var bootstrapCss = ReadTextForResource(htmlTemplatesFolder + ".bootstrap.css.bootstrap.min.css");
			var bootstrapTheme = ReadTextForResource(htmlTemplatesFolder + ".bootstrap.css.bootstrap-theme.min.css");
			var bootstrapJs = ReadTextForResource(htmlTemplatesFolder + ".bootstrap.js.bootstrap.min.js");
			var detailsCss = string.Empty;
			var detailsJs = string.Empty;

			// Event-level CSS and script replace the embedded defaults only when they are
			// non-empty.
			if(string.IsNullOrEmpty(currentEvent.ItemDetailsCSS))
			{
				detailsCss = ReadTextForResource(htmlTemplatesFolder + ".DefaultStyle.css");
			}
			else
			{
				detailsCss = currentEvent.ItemDetailsCSS;
			}

			if (string.IsNullOrEmpty(currentEvent.ItemDetailsJavascript))
			{
				detailsJs = ReadTextForResource(htmlTemplatesFolder + ".DefaultScript.js");
			}
			else
			{
				detailsJs = currentEvent.ItemDetailsJavascript;
			}

			// Only the first REPLACE marker and the first END marker after it are used; if either
			// is missing, the HTML is returned with no inlining.
			var replaceI = html.IndexOf("<!-- ## REPLACE ## -->");
			var endReplaceI = replaceI >= 0 ? html.IndexOf("<!-- ## END REPLACE ## -->", replaceI) : -1;
			if (endReplaceI >= 0)
            {
				// The span covers both markers. With the start marker at index 10 and the end
				// marker at 50, its length is 50 + 26 - 10 = 66, reaching through index 75.
				var replaceString = html.Substring(replaceI, endReplaceI + "<!-- ## END REPLACE ## -->".Length - replaceI);
                if (!string.IsNullOrEmpty(replaceString))
                {
					// jQuery precedes the Bootstrap script that uses it, and the event's CSS and
					// script come last, so their rules and code follow the library ones.
					var newJS = "<script>"  +jquery+ "</script><style>"+bootstrapCss+"</style><style>"+bootstrapTheme+"</style><script>"  +bootstrapJs+ "</script><style>"+detailsCss+"</style><script>"+detailsJs+"</script>";
					// String.Replace swaps every copy of that exact block, not only the first.
					html = html.Replace(replaceString, newJS);
                }
            }
			return html;
        }

		/// <summary>
		/// Shared last step for every detail page; data is the object whose properties supply the
		/// tag values.
		/// </summary>
		public static async Task<string> ParseHtml(string html, object data)
		{
			// Inlining runs first, so tags inside the inlined event CSS or script are replaced as
			// well.
			html = await UpdateLinks(html);

			// Keys are the field names that tags refer to; values are inserted as strings.
			var dict = App.ObjectToDictionary.GetDictionary(data);

			//while there is an open tag
			while (html != null && html.Contains("{#"))
			{
				// Each pass handles the first remaining tag, and because Replace removes every
				// identical copy, a repeated tag is handled once.
				var startIndex = html.IndexOf("{#");
				var endIndex = html.IndexOf("#}", startIndex + 2);
				//an opening marker with no closing one after it ends the tags
				if (endIndex < 0) break;
				// The tag includes both markers, so the field is the text between them.
				var tag = html.Substring(startIndex, endIndex + 2 - startIndex);

				var field = tag.Substring(2, tag.Length - 4);

				var format = "";
				if (field.Contains(":"))
				{
					// The split happens at the first colon only: {#StartDateTime:h:mm tt#} gives
					// field StartDateTime and format h:mm tt, with later colons kept in the
					// format.
					var colonIndex = field.IndexOf(":") + 1;
					format = field.Substring(colonIndex);
					field = field.Substring(0, colonIndex - 1);
				}

				if (dict.ContainsKey(field))
				{
					var newString = dict[field];
					// Only fields whose names contain DateTime are reformatted; the others are
					// inserted as the raw dictionary value.
					if (!field.Contains("DateTime"))
					{
						html = html.Replace(tag, newString);
					}
					else
					{
						DateTime dt;
						//convert date
						if (DateTime.TryParseExact(newString, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture,
												  DateTimeStyles.AssumeLocal, out dt))
						{
							// A format applies only when the stored value parses in the exact
							// yyyy-MM-ddTHH:mm:ss pattern; otherwise the raw value is inserted.
							if (!String.IsNullOrEmpty(format))
							{
								html = html.Replace(tag, dt.ToString(format));
							}
							else
							{
								html = html.Replace(tag, newString);
							}
						}
						else
						{
							html = html.Replace(tag, newString);
						}
					}
				}
				else
				{
					//blank this, we don't know what it is
					html = html.Replace(tag, "");
				}
			}

			return html;
		}

		/// <summary>
		/// Escapes the five HTML-special characters, with &amp; first so the ampersands of entities
		/// added later are not escaped again; &lt; becomes &amp;lt; rather than &amp;amp;lt;. Null
		/// or empty input gives an empty result.
		/// </summary>
		static string HtmlEncode(string value)
		{
			if (string.IsNullOrEmpty(value)) return "";
			return value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&#39;");
		}

		static string ReadTextForResource(string resourcePath)
        {
			// An unknown resource name yields a null stream, and the StreamReader constructor then
			// throws ArgumentNullException.
			var stream = assembly.GetManifestResourceStream(resourcePath);
            String fileContents = "";
            using (var reader = new StreamReader(stream))
            {
                fileContents = reader.ReadToEnd();
            }

            return fileContents;
        }
    }
}
