// Stand-in for NLogUtilityTool (not served by any registry): writes a log row into the log store.
namespace NLogUtilityTool
{
    public static class LogHelper
    {
        /// <summary>The log store; the start sets it.</summary>
        public static IFreeSql Store { get; set; }

        /// <summary>Writes the log row, stamping its CreateTime when it has none.</summary>
        public static void WriteLog<T>(T log) where T : class
        {
            var createTime = typeof(T).GetProperty("CreateTime");
            if (createTime != null && Equals(createTime.GetValue(log), default(DateTime))) createTime.SetValue(log, DateTime.Now);
            Store.Insert(log).ExecuteAffrowsAsync().GetAwaiter().GetResult();
        }
    }
}
