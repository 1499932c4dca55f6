namespace Norlavo.SYS.Core.Entity;

/// <summary>
/// 多语言词条：同一 Type 下 Name 对应译文 Mean
/// </summary>
public class syslanguage : EntityTenant
{
    public string Name { get; set; }

    public string Type { get; set; }

    public string Mean { get; set; }

    public string Remark { get; set; }
}
