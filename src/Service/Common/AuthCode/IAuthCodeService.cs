using System.Threading.Tasks;
using Norlavo.SYS.Application.Service.Common.AuthCode.Dto;

namespace Norlavo.SYS.Application.Service.Common.AuthCode;

/// <summary>
/// 授权码服务接口 - 专门处理文件上传和设备激活授权逻辑
/// </summary>
public interface IAuthCodeService
{
    /// <summary>
    /// 上传授权文件
    /// </summary>
    /// <param name="input">上传授权文件输入参数</param>
    /// <returns>上传授权文件结果</returns>
    Task<UploadAuthFileOutput> UploadAuthFileAsync(UploadAuthFileInput input);

    /// <summary>
    /// 设备激活（认领授权码）
    /// </summary>
    /// <param name="input">设备激活输入参数</param>
    /// <returns>设备激活结果</returns>
    Task<DeviceActivationOutput> ActivateDeviceAsync(DeviceActivationInput input);

    /// <summary>
    /// 查询授权信息（只读）
    /// </summary>
    /// <param name="input">查询授权信息输入参数</param>
    /// <returns>查询授权信息结果</returns>
    Task<QueryAuthInfoOutput> QueryAuthInfoAsync(QueryAuthInfoInput input);
}
