/*
 * Tenant-scoped, so each tenant keeps its own rows for the same GroupCode and Code; Status holds a
 * CommonStatus.
 */
namespace Norlavo.SYS.Core;

/// <summary>
/// 系统参数：同一 GroupCode 的行组成一组设置，Code 为设置项，Value 为其值
/// </summary>
public class SysConfig : EntityTenant
{
    public string Name { get; set; }

    public string Code { get; set; }

    public string Value { get; set; }

    public string SysFlag { get; set; }

    public string Remark { get; set; }

    public CommonStatus Status { get; set; }

    public string GroupCode { get; set; }
}
