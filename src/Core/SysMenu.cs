/*
 * Menu entity for one tree node. Pid names the parent and Pids the whole ancestor chain; the rest
 * covers type, routing, opening mode, weight, order and status.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 菜单（表 sys_menu）：Pids 为上级链，如 "[0],[7],"
/// </summary>
[Table("sys_menu")]
public class SysMenu : EntityTenant
{
    public long Pid { get; set; }

    /// <summary>
    /// Pid and Pids are both stored, so a change to a node's parent must update both.
    /// </summary>
    public string Pids { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }

    public MenuType Type { get; set; }

    public string Icon { get; set; }

    public string Router { get; set; }

    public string Component { get; set; }

    public string Application { get; set; }

    public MenuOpenType OpenType { get; set; }

    /// <summary>是否可见（Y/N）</summary>
    public string Visible { get; set; }

    public MenuWeight Weight { get; set; }

    public int Sort { get; set; }

    public CommonStatus Status { get; set; }
}
