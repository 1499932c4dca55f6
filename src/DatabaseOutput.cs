namespace Norlavo.SYS.Application;

/// <summary>
/// 数据库：DatabaseName 为上下文定位器名，DatabaseComment 为其连接的数据库名
/// </summary>
public class DatabaseOutput
{
    public string DatabaseName { get; set; }

    public string DatabaseComment { get; set; }

    /// <summary>定位器类型（返回前清空）</summary>
    public Type DbContext { get; set; }
}
