/*
 * Registers no Mapster mappings, so adaptations use default name matching.
 */
using Mapster;

namespace Norlavo.SYS.Application;
public partial class CustomMapper : IRegister
{
    public void Register(TypeAdapterConfig config)
    {
    }
}
