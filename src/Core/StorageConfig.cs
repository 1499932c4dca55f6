namespace Norlavo.SYS.Core;

/// <summary>
/// 出入库单据类型的设置，由 BasicTableStorage.ExtendField 的 JSON 解析
/// </summary>
public class StorageConfig
{
}
