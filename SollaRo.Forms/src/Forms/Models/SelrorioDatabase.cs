/*
 * Opens one SQLite connection at the given path and makes sure a table exists for each model type
 * before the setter methods write to it.
 */
using System;

using SQLite;

namespace SollaRo.Forms.Models
{
    public partial class SelrorioDatabase
    {
        readonly SQLiteAsyncConnection database;
        public SelrorioDatabase(string dbPath)
        {
            // The true argument makes sqlite-net store DateTime values as ticks.
            database = new SQLiteAsyncConnection(dbPath, true);
            try
            {
                // Each Wait blocks the constructor until that table exists; if one step throws,
                // the remaining tables are skipped, but the object is still built.
                database.CreateTableAsync<EventItem>().Wait();
                database.CreateTableAsync<AttendeeItem>().Wait();
                database.CreateTableAsync<ContentListItem>().Wait();
                database.CreateTableAsync<EventSettingsItem>().Wait();
                database.CreateTableAsync<ExhibitorItem>().Wait();
                database.CreateTableAsync<ItemAttachment>().Wait();
                database.CreateTableAsync<SessionSpeakerLink>().Wait();
                database.CreateTableAsync<SectionItem>().Wait();
                database.CreateTableAsync<SessionItem>().Wait();
                database.CreateTableAsync<SpeakerItem>().Wait();
                database.CreateTableAsync<SplashScreenItem>().Wait();
                database.CreateTableAsync<MapItem>().Wait();
                database.CreateTableAsync<MapArea>().Wait();
                database.CreateTableAsync<BannerAd>().Wait();
            }
            catch (Exception ex)
            {
                // Wait wraps failures in an AggregateException, so the inner exception carries the
                // actual SQLite error.
                App.Logger.Log($"Exception: {ex.Message}\n{ex.InnerException}");
            }
        }
    }
}
