/*
 * Sets up the app's root page and exposes shared platform services as static properties. The
 * constructor builds a navigation stack that starts at the event selection page. Each service is
 * fetched from the Xamarin.Forms DependencyService on first read and cached in a static field, so
 * later reads return the same object. StorageManager also runs Init at that point, and the
 * database is opened from a platform-supplied SQLite path. OnStart registers AppCenter analytics
 * and crash reporting.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using SollaRo.Forms.Models;
using SollaRo.Forms.Views;

namespace SollaRo.Forms
{
    public partial class App : Application
	{
        /// <summary>
        /// Plain static fields that no code here assigns, so they keep the double default of 0
        /// until set elsewhere.
        /// </summary>
        public static double ScreenWidth;
        public static double ScreenHeight;

        /// <summary>
        /// Backing fields for the lazy properties below; a null value means the service or path has
        /// not been fetched yet.
        /// </summary>
        private static string documentsDirectoryPath;
        private static IObjectToDictionary objectToDictionary;
        private static SelrorioDatabase database;
        private static IDebugLogger logger;
        private static IStorageManager storageManager;
        private static IFileHelper fileHelper;

        /// <summary>
        /// When set, the item details pages take their scripts from this folder instead of the
        /// personal folder.
        /// </summary>
        public static string TestScriptsFolder;

        public App ()
		{
			InitializeComponent();

            // Wrapping the first page in a NavigationPage lets later pages be pushed onto a back
            // stack.
            MainPage = new NavigationPage(new EventSelectionPage());
		}

        public static IFileHelper FileHelper
        {
            get
            {
                if (fileHelper == null)
                {
                    fileHelper = DependencyService.Get<IFileHelper>();
                }                
                return fileHelper;
            }
        }

        public static string DocumentsDirectoryPath
        {
            get
            {
                if (documentsDirectoryPath == null)
                {
                    // Reads FileHelper, so the first read of this path also resolves and caches
                    // the file helper.
                    documentsDirectoryPath = FileHelper.GetPersonalDirectoryPath();
                }                
                return documentsDirectoryPath;
            }
        }

        public static IObjectToDictionary ObjectToDictionary
        {
            get
            {
                if (objectToDictionary == null)
                {
                    objectToDictionary = DependencyService.Get<IObjectToDictionary>();
                }
                return objectToDictionary;
            }
        }

        public static IStorageManager StorageManager
        {
            get
            {
                if (storageManager == null)
                {
                    storageManager = DependencyService.Get<IStorageManager>();
                    // Init sits inside the null check next to the assignment, so it runs once when
                    // the manager is first fetched rather than on every read.
                    storageManager.Init();
                }                
                return storageManager;
            }
        }

        public static IDebugLogger Logger
        {
            get
            {
                if (logger == null)
                {
                    logger = DependencyService.Get<IDebugLogger>();
                }
                return logger;
            }
        }

        public static SelrorioDatabase Database
        {
            get
            {
                if (database == null)
                {
                    // create and initialise connection on first database access
                    database = new SelrorioDatabase(DependencyService.Get<IFileHelper>().GetLocalSqliteDatabasePath("SollaRoSQL.db3"));
                }
                // Every later read returns this same instance, so all callers share one
                // SelrorioDatabase.
                return database;
            }
        }

        /// <summary>
        /// Starts AppCenter with both the Analytics and Crashes services whenever the platform
        /// calls OnStart.
        /// </summary>
        protected override void OnStart ()
        {
            // Register for AppCenter Analytics and Crash Reporting
            AppCenter.Start("ios=<APPCENTER_IOS_APP_SECRET>;android=<APPCENTER_ANDROID_APP_SECRET>", typeof(Analytics), typeof(Crashes));
        }

		protected override void OnSleep ()
		{
        }

		protected override void OnResume ()
		{
        }
    }
}
