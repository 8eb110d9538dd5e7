/*
 * Holds the row data for a session list: display strings plus the SessionItem behind them.
 */
namespace SollaRo.Forms.Views
{
    public class SessionListItem
    {
        public string Name { get; set; }
        public string Location { get; set; }

        public string Times { get; set; }

        public SessionItem Model { get; set; }
    }
}
