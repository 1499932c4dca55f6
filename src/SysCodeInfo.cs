/*
 * Bundles one SysCodeGen record with its list of SysCodeGenConfig entries.
 */
using Norlavo.SYS.Core;

namespace Norlavo.SYS.Application;

public class SysCodeInfo
{
    public SysCodeGen codeModel { get; set; }
    /// <summary>
    /// No initializer, so this list stays null until a caller assigns it.
    /// </summary>
    public  List<SysCodeGenConfig> codeList { get; set; }
}
