namespace Norlavo.SYS.Application
{
    public class Mtool
    {



        public static List<Msql> mssql = new List<Msql>();



        public static void Write(string api, string sql, string data)
        {
            if (Furion.App.Configuration["DbSet:SqlLog"] == "1")
            {
                mssql.Add(new Msql { Api = api, Sql = sql, Data = data, Time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                if (mssql.Count > 10) mssql.RemoveAt(0);
            }

        }

    }

    public class Msql
    {
        public string Api { get; set; }
        public string Sql { get; set; }

        public string Data { get; set; }

        public string Time { get; set; }


    }
}
