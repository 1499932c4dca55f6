// Stand-in for the Furion framework (not served by any registry): the DI markers and their registration.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Furion.DependencyInjection
{
    /// <summary>Marker of a class that the DI scan registers.</summary>
    public interface IPrivateDependency { }

    /// <summary>Registered as a transient service, as itself and as each of its own interfaces.</summary>
    public interface ITransient : IPrivateDependency { }

    public static class DependencyInjectionServiceCollectionExtensions
    {
        /// <summary>
        /// Registers each class of the assembly that implements <see cref="ITransient"/> as itself
        /// and as each of its interfaces, the framework's markers aside.
        /// </summary>
        public static IServiceCollection AddTransientServices(this IServiceCollection services, Assembly assembly)
        {
            var types = assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(ITransient).IsAssignableFrom(t));
            foreach (var type in types)
            {
                services.AddTransient(type);
                foreach (var face in type.GetInterfaces().Where(i => !i.Namespace.StartsWith("Furion")))
                    services.AddTransient(face, sp => sp.GetRequiredService(type));
            }
            return services;
        }
    }
}
