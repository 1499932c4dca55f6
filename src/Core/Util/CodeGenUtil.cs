/*
 * Lookups for code generation: whether a column is common to every table, and a two-step mapping
 * from a database column type to a .NET type name and then to a form control type. For example,
 * "BIGINT" becomes long and then fk. A null or unknown database type falls back to string and then
 * input.
 */
namespace Norlavo.SYS.Core.Util;

/// <summary>
/// 代码生成工具：公共列、数据库类型与 .NET 类型、控件类型的对应
/// </summary>
public static class CodeGenUtil
{
    /// <summary>
    /// The names are matched without regard to case, so "id" or "TENANTID" also count as common.
    /// </summary>
    private static readonly string[] CommonColumns = { "Id", "CreatedTime", "UpdatedTime", "CreatedUserId", "CreatedUserName", "UpdatedUserId", "UpdatedUserName", "IsDeleted", "TenantId" };

    /// <summary>每个表都有的公共列</summary>
    public static bool IsCommonColumn(string columnName) => CommonColumns.Contains(columnName, StringComparer.OrdinalIgnoreCase);

    /// <summary>数据库类型转为 .NET 类型名</summary>
    public static string ConvertDataType(string dataType) => (dataType ?? "").ToLowerInvariant() switch
    {
        "bigint" => "long",
        "int" or "smallint" or "mediumint" => "int",
        "tinyint" or "bit" => "bool",
        "decimal" or "double" or "float" => "decimal",
        "datetime" or "date" or "timestamp" => "DateTime",
        _ => "string",
    };

    /// <summary>.NET 类型名转为控件类型</summary>
    public static string DataTypeToEff(string netType) => (netType ?? "").ToLowerInvariant() switch
    {
        "long" => "fk",
        "int" => "integer",
        "bool" => "switch",
        "decimal" => "decimal",
        "datetime" => "dateTime",
        _ => "input",
    };
}
