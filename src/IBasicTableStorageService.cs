namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Same shape as IBasicTableService, but Add and Update take the BasicTableStorage entity
    /// itself instead of a TableConfig.
    /// </summary>
    public interface IBasicTableStorageService
    {
        /// <summary>
        /// 基础数据分页
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<PageResult<BasicTableStorage>> Page(PageInputBase input);

        /// <summary>
        /// 新增基础数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<XnRestfulResult<long>> Add(BasicTableStorage input);

        /// <summary>
        /// 删除基础数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<XnRestfulResult<long>> Delete(DeleteBasicTableStorageInput input);

        /// <summary>
        /// 编辑基础数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<XnRestfulResult<long>> Update(BasicTableStorage input);
    }
}
