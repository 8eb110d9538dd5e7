/*
 * Checks how the database turns the session start times of one section into day labels. It uses a
 * fresh database file for each call, so rows from other tests cannot leak in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SollaRo.Forms.Models;
using Xunit;

namespace SollaRo.Tests
{
    public class DatabaseRulesTests
    {
        static readonly Guid Section = Guid.NewGuid();

        /// <summary>
        /// Saves one session per start string into Section, with the string as its title. It then
        /// adds a May 9 session in a random other section, which the query must ignore.
        /// </summary>
        static async Task<SelrorioDatabase> DatabaseWith(params string[] starts)
        {
            var database = new SelrorioDatabase(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db3"));
            foreach (var start in starts)
                await database.SaveSessionItem(new SessionItem { Id = Guid.NewGuid(), SectionID = Section, StartDateTime = start, Title = start });
            await database.SaveSessionItem(new SessionItem { Id = Guid.NewGuid(), SectionID = Guid.NewGuid(), StartDateTime = "2027-05-09T09:00:00" });
            return database;
        }

        [Fact]
        public async Task SessionDaysAreOneLabelADayInTheOrderMetLeavingOutUnreadableStarts()
        {
            // May 5 comes first and gives the first label. The two May 4 starts collapse into one
            // label. "May 6th" cannot be read, so it is dropped.
            var database = await DatabaseWith("2027-05-05T09:00:00", "2027-05-04T09:00:00", "2027-05-04T13:15:00", "May 6th");

            var days = await database.GetSessionDaysForSectionAsync(Section);

            Assert.Equal(new[] { "Wednesday May 5, 2027", "Tuesday May 4, 2027" }, days);
        }
    }
}
