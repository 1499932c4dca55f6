namespace Norlavo.SYS.Application;

/// <summary>
/// 字典类型服务
/// </summary>
public interface ISysDictTypeService
{
    /// <summary>
    /// 按字典类型编码取其字典值（按排序）
    /// </summary>
    Task<List<SysDictData>> GetSysDicDataLists(string code);
}
