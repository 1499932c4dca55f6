// Stand-in for the Furion framework (not served by any registry): entity marker and database locators.
namespace Furion.DatabaseAccessor
{
    /// <summary>Marker of an entity that the repositories serve.</summary>
    public interface IPrivateEntity { }

    /// <summary>Names a database (a DbContext) that repositories and raw SQL run on.</summary>
    public interface IDbContextLocator { }

    /// <summary>The main database.</summary>
    public sealed class MasterDbContextLocator : IDbContextLocator { }

    /// <summary>The database of the tenants.</summary>
    public sealed class MultiTenantDbContextLocator : IDbContextLocator { }
}
