using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 单据编码配置（表 sys_ass_num）：前缀 nupre + 日期（按 numod）+ 流水号；nunex 为下一个流水号，
/// cudat 为最近一次生成的日期，nflag 为真时按初始编号生成
/// </summary>
[Table("sys_ass_num")]
public class SysAssNum : EntityTenant
{
    /// <summary>编码</summary>
    public string code { get; set; }

    /// <summary>名称</summary>
    public string name { get; set; }

    /// <summary>编码方式：uuid、nodate、yyyymmdd、yymmdd、yyyymm、yymm、yymmxx、yy、yyyymmdd-m、resetnodatebydya</summary>
    public string numod { get; set; }

    /// <summary>前缀</summary>
    public string nupre { get; set; }

    /// <summary>首次生成</summary>
    public bool? nflag { get; set; }

    /// <summary>下一个流水号</summary>
    public string nunex { get; set; }

    /// <summary>流水号长度</summary>
    public int? nulen { get; set; }

    /// <summary>最近生成的日期</summary>
    public string cudat { get; set; }

    /// <summary>备注</summary>
    public string notes { get; set; }
}
