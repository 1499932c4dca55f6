/*
 * Declares one async hook taking DynamicTableInput and returning an XnRestfulResult carrying a
 * string.
 */
namespace Norlavo.SYS.Application
{
    public interface IAddCallBack
    {
        /// <summary>
        /// 添加数据后回调数据
        /// </summary>
        /// <returns></returns>
        Task<XnRestfulResult<string>> AfterAddCallBack(DynamicTableInput input);
    }
}
