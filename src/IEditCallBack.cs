/*
 * Same shape as the add hook: DynamicTableInput in, XnRestfulResult of string out.
 */
namespace Norlavo.SYS.Application
{
    public interface IEditCallBack
    {
        /// <summary>
        /// 修改数据后回调数据
        /// </summary>
        /// <returns></returns>
        Task<XnRestfulResult<string>> AfterEditCallBack(DynamicTableInput input);
    }
}
