using Furion.DatabaseAccessor;

namespace Norlavo.SYS.Core;

/// <summary>
/// 客户库数据库定位器
/// </summary>
public sealed class CustomDbContextLocator : IDbContextLocator
{
}
