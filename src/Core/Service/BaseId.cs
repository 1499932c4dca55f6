using System.ComponentModel.DataAnnotations;

namespace Norlavo.SYS.Core.Service;

/// <summary>
/// 只含主键的输入参数
/// </summary>
public class BaseId
{
    /// <summary>主键Id</summary>
    [Required(ErrorMessage = "Id不能为空")]
    public virtual long Id { get; set; }
}
