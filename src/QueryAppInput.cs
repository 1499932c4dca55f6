namespace Norlavo.SYS.Application
{
    /// <summary>
    /// 应用数据查询
    /// </summary>
    public class QueryAppInput : BaseId
    {
    }
}
