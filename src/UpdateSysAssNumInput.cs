/*
 * Adds the Id of the numbering configuration to update to SysAssNumInput.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 更新编码配置输入参数
/// </summary>
public class UpdateSysAssNumInput : SysAssNumInput
{
    [Required(ErrorMessage = "Id主键不能为空")]
    public long Id { get; set; }
}
