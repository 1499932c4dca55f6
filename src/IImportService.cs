namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Templates are looked up by menu id, for the main and the detail parts; ImportData returns an
    /// int, LoadData a dynamic.
    /// </summary>
    public interface IImportService
    {
        /// <summary>
        /// 获取模板下载url
        /// </summary>
        /// <returns>模板下载url,图片url,根据业务类型info不同返回的类型不同</returns>
        Task<dynamic> GetImportTemplate(long menuId);

        /// <summary>
        /// 获取模板下载url
        /// </summary>
        /// <returns>模板下载url,图片url,根据业务类型info不同返回的类型不同</returns>
        Task<dynamic> GetDetailImportTemplate(long menuId);

        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="param">导入参数</param>
        /// <returns></returns>
        Task<int> ImportData(ImportInput param);

        /// <summary>
        /// 导入数据
        /// </summary>
        /// <param name="param">导入参数</param>
        /// <returns></returns>
        Task<dynamic> LoadData(ImportInput param);
    }
}
