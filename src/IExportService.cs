namespace Norlavo.SYS.Application
{
    /// <summary>
    /// The export result is dynamic, so callers must know its runtime shape.
    /// </summary>
    public interface IExportService
    {
        /// <summary>
        /// 导出数据
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        Task<dynamic> ExportData(ExportInput param);
    }
}
