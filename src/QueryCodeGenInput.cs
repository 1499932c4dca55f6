/*
 * Adds no members, so its only content comes from BaseId.
 */
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application;

public class QueryCodeGenInput : BaseId
{
}
