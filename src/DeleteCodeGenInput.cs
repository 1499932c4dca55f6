/*
 * Adds no members, so it carries only what BaseId defines.
 */
using Norlavo.SYS.Core.Service;

namespace Norlavo.SYS.Application;

public class DeleteCodeGenInput : BaseId
{
}
