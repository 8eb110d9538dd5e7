/*
 * A plain data holder with two settable text values, Title and Subtitle.
 */
using System;

namespace SollaRo.Forms.Views
{
    public class ScheduleDayItem
    {
        public String Title { get; set; }
        public String Subtitle { get; set; }
    }
}
