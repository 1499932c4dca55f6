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
    /// parameter with no binding attribute binds from the JSON body, but from the query on GET. Where such a derived route would
    /// match another action of the controller (an overload), its simple parameters are added as route
    /// segments, e.g. Delete(input, tenantid) becomes Delete/{tenantid}.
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
                var derived = controller.Actions.Where(a => ConfigureAction(a, name, classRouted)).ToList();
                foreach (var action in derived.Where(a => controller.Actions.Any(other => other != a && Route(other) == Route(a))))
                {
                    foreach (var parameter in action.Parameters.Where(p => IsSimple(p.ParameterType)))
                    {
                        action.Selectors[0].AttributeRouteModel.Template += "/{" + parameter.ParameterName + "}";
                        parameter.BindingInfo = new BindingInfo { BindingSource = BindingSource.Path };
                    }
                }
            }
        }

        private static string Route(ActionModel action)
            => string.Join("|", action.Selectors.Select(s => s.AttributeRouteModel?.Template?.ToLowerInvariant() + " " + string.Join(",", s.ActionConstraints.OfType<HttpMethodActionConstraint>().SelectMany(c => c.HttpMethods))));

        /// <summary>Names, routes and binds the action; true when its route was derived here.</summary>
        private static bool ConfigureAction(ActionModel action, string controllerName, bool classRouted)
        {
            var derived = false;
            var actionName = action.ActionMethod.Name;
            if (actionName.EndsWith("Async") && actionName.Length > 5) actionName = actionName[..^5];
            var verb = actionName.StartsWith("Get", StringComparison.OrdinalIgnoreCase) ? "GET" : "POST";
            foreach (var selector in action.Selectors)
            {
                if (selector.AttributeRouteModel?.Template == null)
                {
                    var template = classRouted ? actionName : $"api/{controllerName}/{actionName}";
                    selector.AttributeRouteModel = new AttributeRouteModel { Template = template };
                    derived = true;
                }
                if (!selector.ActionConstraints.OfType<HttpMethodActionConstraint>().Any())
                    selector.ActionConstraints.Add(new HttpMethodActionConstraint(new[] { verb }));
            }
            var isGet = action.Selectors.SelectMany(s => s.ActionConstraints.OfType<HttpMethodActionConstraint>()).Any(c => c.HttpMethods.Contains("GET"));
            foreach (var parameter in action.Parameters.Where(p => !isGet && p.BindingInfo?.BindingSource == null && !IsSimple(p.ParameterType)))
            {
                parameter.BindingInfo ??= new BindingInfo();
                parameter.BindingInfo.BindingSource = BindingSource.Body;
            }
            return derived;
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
