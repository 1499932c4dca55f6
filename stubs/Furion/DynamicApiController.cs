// Stand-in for the Furion framework (not served by any registry): classes marked IDynamicApiController
// become MVC controllers, named and routed by the rules their callers rely on.
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.DependencyInjection;

namespace Furion.DynamicApiController
{
    /// <summary>Marker: the class is an HTTP controller.</summary>
    public interface IDynamicApiController { }

    /// <summary>Groups, name and order of a controller or action; metadata only.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false)]
    public sealed class ApiDescriptionSettingsAttribute : Attribute
    {
        public ApiDescriptionSettingsAttribute(params string[] groups) => Groups = groups;

        public string[] Groups { get; }

        public string Name { get; set; }

        public int Order { get; set; }
    }

    internal sealed class DynamicApiControllerFeatureProvider : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo typeInfo)
            => typeof(IDynamicApiController).IsAssignableFrom(typeInfo) && typeInfo.IsClass && typeInfo.IsPublic
               && !typeInfo.IsAbstract && !typeInfo.ContainsGenericParameters;
    }

    /// <summary>
    /// Controller name = class name less "Service". An action with no route of its own gets its
    /// method name (less "Async") under the class route, or api/{controller}/{action} where the class
    /// has none. Verb: the attribute's, else GET for names starting with Get, else POST. A complex
    /// parameter with no binding attribute binds from the JSON body.
    /// </summary>
    internal sealed class DynamicApiConvention : IApplicationModelConvention
    {
        public void Apply(ApplicationModel application)
        {
            foreach (var controller in application.Controllers.Where(c => typeof(IDynamicApiController).IsAssignableFrom(c.ControllerType)))
            {
                var name = controller.ControllerType.Name;
                if (name.EndsWith("Service") && name.Length > "Service".Length) name = name[..^"Service".Length];
                controller.ControllerName = name;
                var classRouted = controller.Selectors.Any(s => s.AttributeRouteModel != null);
                foreach (var action in controller.Actions) ConfigureAction(action, name, classRouted);
            }
        }

        private static void ConfigureAction(ActionModel action, string controllerName, bool classRouted)
        {
            var actionName = action.ActionMethod.Name;
            if (actionName.EndsWith("Async") && actionName.Length > 5) actionName = actionName[..^5];
            var verb = actionName.StartsWith("Get", StringComparison.OrdinalIgnoreCase) ? "GET" : "POST";
            foreach (var selector in action.Selectors)
            {
                if (selector.AttributeRouteModel?.Template == null)
                {
                    var template = classRouted ? actionName : $"api/{controllerName}/{actionName}";
                    selector.AttributeRouteModel = new AttributeRouteModel { Template = template };
                }
                if (!selector.ActionConstraints.OfType<HttpMethodActionConstraint>().Any())
                    selector.ActionConstraints.Add(new HttpMethodActionConstraint(new[] { verb }));
            }
            foreach (var parameter in action.Parameters.Where(p => p.BindingInfo?.BindingSource == null && !IsSimple(p.ParameterType)))
            {
                parameter.BindingInfo ??= new BindingInfo();
                parameter.BindingInfo.BindingSource = BindingSource.Body;
            }
        }

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                   || type == typeof(DateTimeOffset) || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(CancellationToken)
                   || typeof(IFormFile).IsAssignableFrom(type) || typeof(IFormFileCollection).IsAssignableFrom(type);
        }
    }

    public static class DynamicApiControllerMvcBuilderExtensions
    {
        /// <summary>Turns the <see cref="IDynamicApiController"/> classes into controllers.</summary>
        public static IMvcBuilder AddDynamicApiControllers(this IMvcBuilder builder)
        {
            builder.ConfigureApplicationPartManager(m => m.FeatureProviders.Add(new DynamicApiControllerFeatureProvider()));
            builder.Services.Configure<MvcOptions>(o => o.Conventions.Add(new DynamicApiConvention()));
            return builder;
        }
    }
}
