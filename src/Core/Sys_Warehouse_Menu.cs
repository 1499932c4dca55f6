/*
 * Links one warehouse Id to one menu Id, so the menu set can differ by warehouse.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 仓库的菜单（表 sys_warehouse_menu）：Ck_id 0 为所有仓库
/// </summary>
[Table("sys_warehouse_menu")]
public class Sys_Warehouse_Menu : EntityTenant
{
    public long Ck_id { get; set; }

    public long Menu_id { get; set; }
}
