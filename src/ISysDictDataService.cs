namespace Norlavo.SYS.Application;

/// <summary>
/// 字典值服务（公开接口注入，未调用成员）
/// </summary>
public interface ISysDictDataService
{
}
