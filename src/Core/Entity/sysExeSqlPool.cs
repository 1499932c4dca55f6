namespace Norlavo.SYS.Core.Entity;

/// <summary>
/// SQL 模板：SqlType 1 为 INSERT，0 为 UPDATE；FieldSql、WhereSql 为 JSON
/// </summary>
public class sysExeSqlPool : EntityTenant
{
    public string SqlActionName { get; set; }

    public int SqlType { get; set; }

    public string TableName { get; set; }

    public string FieldSql { get; set; }

    public string WhereSql { get; set; }

    public int Status { get; set; }

    public string Remark { get; set; }
}
