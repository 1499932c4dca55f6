/*
 * Declares one async hook taking DeleteDynamicTableInput and returning an XnRestfulResult carrying
 * a long.
 */
namespace Norlavo.SYS.Application
{
    public interface IDeleteCallBack
    {
        /// <summary>
        /// 删除数据后回调数据
        /// </summary>
        /// <returns></returns>
        Task<XnRestfulResult<long>> AfterDeleteCallBack(DeleteDynamicTableInput input);
    }
}
