/*
 * Low-code module entity; SysLowCodeDataBase rows refer to its Id.
 */
namespace Furion.Extras.Norlavo.SYS.Entity;

/// <summary>
/// 低代码模块
/// </summary>
public class SysLowCode : global::Norlavo.SYS.Core.EntityTenant
{
    public string Name { get; set; }
}
