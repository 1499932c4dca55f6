using Mapster;

namespace Norlavo.SYS.Application;
public partial class CustomMapper : IRegister
{
}
