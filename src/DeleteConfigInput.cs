/*
 * Adds no members; all its data is inherited from BaseId.
 */
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application;

public class DeleteConfigInput : BaseId
{
}
