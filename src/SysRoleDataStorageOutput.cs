/*
 * Returned shape of a role data permission entry: role id, storage id and key.
 */
using Furion.DatabaseAccessor;

namespace Norlavo.SYS.Application
{
    public class SysRoleDataStorageOutput
    {
        public long SysRoleId { get; set; }

        public long SysStorageId { get; set; }

        public long Id { get; set; }
    }
}
