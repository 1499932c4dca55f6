/*
 * Implements the after-add callback by returning a fixed success result, whatever the input.
 */
using System.Threading.Tasks;
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

/// <summary>
/// 新增后回调方法
/// </summary>
public class TestAddCallBack : IAddCallBack
{
    /// <summary>
    /// 新增后回调
    /// </summary>
    public async Task<XnRestfulResult<string>> AfterAddCallBack(DynamicTableInput input)
    {
        // Every call gets the same message and data, since nothing is read from input.
        var result = new XnRestfulResult<string>
        {
            Success = true,
            Message = "更新成功",
            Data = "1111"
        };
        return result;
    }
}
