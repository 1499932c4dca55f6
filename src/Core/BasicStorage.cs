/*
 * Warehouse entity with only a Name of its own; as an EntityTenant it falls under
 * DefaultDbContext's per-tenant query filter.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 仓库（表 basic_storage）
/// </summary>
[Table("basic_storage")]
public class BasicStorage : EntityTenant
{
    public string Name { get; set; }
}
