/*
 * Pairs a numeric MId with a Type string; nothing here validates either.
 */
namespace Norlavo.SYS.Application;

public class QueryCodeInfoType
{
    public long MId { get; set; }
    public string Type { get; set; }
}
