namespace Norlavo.SYS.Application
{
    /// <summary>
    /// Page lists BasicTable rows, while Add and Update both take a TableConfig; every writing call
    /// returns a long.
    /// </summary>
    public interface IBasicTableService
    {
        /// <summary>
        /// 基础数据分页
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<PageResult<BasicTable>> Page(PageInputBase input);

        /// <summary>
        /// 新增基础数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<XnRestfulResult<long>> Add(TableConfig input);

        /// <summary>
        /// 删除基础数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<XnRestfulResult<long>> Delete(DeleteBasicTableInput input);

        /// <summary>
        /// 编辑基础数据
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        Task<XnRestfulResult<long>> Update(TableConfig input);
    }
}
