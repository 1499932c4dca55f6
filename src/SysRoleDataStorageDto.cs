/*
 * Plain record pairing a role id with a storage id, plus its key.
 */
namespace Norlavo.SYS.Application;

public class SysRoleDataStorageDto
{
    public long SysRoleId { get; set; }
    public long SysStorageId { get; set; }
    public long Id { get; set; }
}
