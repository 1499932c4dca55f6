namespace Norlavo.SYS.Core;

/// <summary>
/// 文件关联的对象类型
/// </summary>
public enum FileObjectType
{
    导入规则附件 = 5,
}
