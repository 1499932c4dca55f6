/*
 * Result row pairing a business object id with one attached file path.
 */
namespace Norlavo.SYS.Application;

public class SysFileObjectInfoOutput
{
    public long ObjectId { get; set; }
    public string Path { get; set; }
}
