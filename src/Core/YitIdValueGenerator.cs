/*
 * EF Core value generator that issues Ids from the Yitter snowflake-style generator.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.ValueGeneration;
using Yitter.IdGenerator;

namespace Norlavo.SYS.Core;

/// <summary>
/// 实体 Id：加入上下文时为 0 则取 YitIdHelper.NextId()
/// </summary>
public class YitIdValueGenerator : ValueGenerator<long>
{
    /// <summary>
    /// False marks the Id as final, so EF saves it as generated and does not replace it with a
    /// database value.
    /// </summary>
    public override bool GeneratesTemporaryValues => false;

    public override long Next(EntityEntry entry) => YitIdHelper.NextId();
}
