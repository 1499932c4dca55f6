using Furion.DatabaseAccessor;

namespace Norlavo.SYS.Core;

/// <summary>
/// 业务库（SaaS）数据库定位器
/// </summary>
public sealed class SaasDbContextLocator : IDbContextLocator
{
}
