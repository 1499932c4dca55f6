using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Application.Service.Common.AuthCode.Dto;

/// <summary>
/// JSON授权文件上传输入参数
/// </summary>
public class UploadAuthFileInput
{
    /// <summary>
    /// JSON授权文件的Base64内容
    /// </summary>
    [Required(ErrorMessage = "授权文件不能为空")]
    public string FileContent { get; set; } = default!;
    
    /// <summary>
    /// 文件名
    /// </summary>
    [Required(ErrorMessage = "文件名不能为空")]
    public string FileName { get; set; } = default!;
}
