/*
 * Holds the id, name, code, active flag and sort order of one application returned to callers.
 */
namespace Norlavo.SYS.Application;

public class AppOutput
{

    public long Id { get; set; }

    /// <summary>
    /// 应用名称
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 应用编码
    /// </summary>
    public string Code { get; set; }

    public string Active { get; set; }
    public int Sort { get; set; }
}
