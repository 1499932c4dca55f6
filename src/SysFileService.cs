namespace Norlavo.SYS.Application;

/// <summary>
/// 文件服务（上传接口注入，未调用成员）
/// </summary>
public class SysFileService : ITransient
{
}
