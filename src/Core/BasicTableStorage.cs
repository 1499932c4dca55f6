/*
 * Defines a stock-in or stock-out document type tied to a warehouse and a preceding form. Its
 * settings live as text in ExtendField, and StorageConfig is never saved and must be filled from
 * that text by the caller.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Norlavo.SYS.Core;

/// <summary>
/// 出入库单据类型（表 basic_table_storage）：Direction 1 入库、2 出库，TableId 为前置单据的表单
/// </summary>
[Table("basic_table_storage")]
public class BasicTableStorage : EntityTenant
{
    public string Name { get; set; }

    public long TableId { get; set; }

    public int Direction { get; set; }

    public long StorageId { get; set; }

    public string ExtendField { get; set; }

    /// <summary>由 ExtendField 解析，不存库</summary>
    [NotMapped]
    public StorageConfig StorageConfig { get; set; }
}
