/*
 * Keeps the latest SQL statements in a static in-memory list when the DbSet:SqlLog setting is "1";
 * every caller shares the same list.
 */
namespace Norlavo.SYS.Application
{
    public class SqlLog
    {



        public static List<SqlLogEntry> Entries = new List<SqlLogEntry>();



        public static void Write(string api, string sql, string data)
        {
            if (Furion.App.Configuration["DbSet:SqlLog"] == "1")
            {
                Entries.Add(new SqlLogEntry { Api = api, Sql = sql, Data = data, Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                // Trims from the front after adding, so the list holds at most 10 entries and the
                // eleventh write drops the oldest.
                if (Entries.Count > 10) Entries.RemoveAt(0);
            }

        }

    }

    public class SqlLogEntry
    {
        public string Api { get; set; }
        public string Sql { get; set; }

        public string Data { get; set; }

        public string Time { get; set; }


    }
}
