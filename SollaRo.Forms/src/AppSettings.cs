/*
 * Static, mutable configuration shared by the whole app: the app's identity and signing secret,
 * the API base address, the local build number, theme colors and store links, all read directly by
 * SelrorioApiHelper and other code.
 */
namespace SollaRo
{
    public class AppSettings
    {
        public AppSettings()
        {
        }
        /// <summary>
        /// Placed in the build-number, event search and simple-events request paths.
        /// </summary>
        public static string AppID = "00000000-0000-0000-0000-000000000000";
        /// <summary>
        /// The app's shared secret, base64, that CustomDelegatingHandler signs each request with.
        /// </summary>
        public static string APISecretKey = "AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=";
        /// <summary>
        /// GetLatestBuildNumber returns this when the server call fails.
        /// </summary>
        public static int AppBuildNumber = 1;
        /// <summary>
        /// Used when no apiBase is passed; request paths are appended starting with '/', so keep no
        /// trailing slash.
        /// </summary>
        public static string API_BASE_URL = "https://events-api.example/api";
        public static string MenuHeaderBackgroundColor = "5FB404";
        public static string MenuHeaderTextColor = "FAFAFA";
        public static string AppPrimaryColor = "3496DB";

        public static string URL_IOS_STORE = "https://itunes.apple.com/us/app/events-container/id0000000000?mt=8";
        public static string URL_ANDROID_STORE = "https://play.google.com/store/apps/details?id=com.example.eventscontainer";
    }
}
