using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application;

/// <summary>
/// Carries only the inherited id of the configuration entry to query.
/// </summary>
public class QueryConfigInput : BaseId
{
}
