/*
 * Carries the fields of a numbering configuration; SysAssNumOutput and UpdateSysAssNumInput add an
 * Id, and derived types can override the virtual members.
 */
namespace Norlavo.SYS.Application;

/// <summary>
/// 编码配置输入参数
/// </summary>
public class SysAssNumInput
{
    public virtual string code { get; set; }

    public virtual string name { get; set; }

    /// <summary>编码方式</summary>
    public virtual string numod { get; set; }

    public virtual string nupre { get; set; }

    public virtual bool? nflag { get; set; }

    public virtual string nunex { get; set; }

    public virtual int? nulen { get; set; }

    public virtual string cudat { get; set; }

    public virtual string notes { get; set; }
}
