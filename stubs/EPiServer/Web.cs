// Stand-in for the CMS's API: its web and edit-UI parts (modules and their resources, REST stores,
// components, editor metadata, block controllers, edit attributes) and the module that sets up the
// in-memory host services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Localization;
using EPiServer.ServiceLocation;
using EPiServer.Shell.Services.Rest;
using EPiServer.Shell.ViewComposition;

namespace EPiServer.Web
{
    /// <summary>
    /// Registers the host's services: the content store under its interfaces, soft links,
    /// localization from the language files in the folders named lang below the application,
    /// property interceptors, routing and components.
    /// </summary>
    [InitializableModule]
    public class InitializationModule : IConfigurableModule
    {
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            var repository = new ContentRepository();
            var languageFiles = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.xml", SearchOption.AllDirectories)
                .Where(f => Path.GetFileName(Path.GetDirectoryName(f)) == "lang");
            context.Services.AddSingleton(repository)
                .AddSingleton<IContentLoader>(repository)
                .AddSingleton<IContentEvents>(repository)
                .AddSingleton<IPublishedStateAssessor>(repository)
                .AddSingleton<IContentModelUsage>(repository)
                .AddSingleton<IContentTypeRepository>(repository)
                .AddSingleton<IContentSoftLinkRepository>(new ContentSoftLinkRepository())
                .AddSingleton(new LocalizationService(languageFiles) { FallbackCulture = new System.Globalization.CultureInfo("en") })
                .AddSingleton(new ContentDataInterceptorHandler())
                .AddSingleton<Routing.IPageRouteHelper>(new Routing.PageRouteHelper())
                .AddSingleton<IComponentManager>(new ComponentManager());
        }

        public void Initialize(InitializationEngine context)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }

    public static class PermanentLinkUtility
    {
        public static Guid FindGuid(ContentReference contentLink) => ServiceLocator.Current.GetInstance<IContentLoader>().Get<IContent>(contentLink).ContentGuid;

        public static ContentReference FindContentReference(Guid contentGuid) =>
            ServiceLocator.Current.GetInstance<ContentRepository>().Find(contentGuid)?.ContentLink ?? ContentReference.EmptyReference;
    }
}

namespace EPiServer.Web.Routing
{
    public class UrlResolver
    {
        public static UrlResolver Current { get; } = new UrlResolver();
    }

    public interface IPageRouteHelper
    {
        IContent Content { get; }
    }

    /// <summary>
    /// The content that the current request is routed to: its route value "id".
    /// </summary>
    public class PageRouteHelper : IPageRouteHelper
    {
        public IContent Content => HttpContext.Current?.Request.RequestContext.RouteData.Values["id"] is string id
            ? ServiceLocator.Current.GetInstance<IContentLoader>().Get<IContent>(ContentReference.Parse(id))
            : null;
    }
}

namespace EPiServer.Web.Mvc
{
    public abstract class BlockController<T> : Controller where T : BlockData
    {
        public abstract ActionResult Index(T currentContent);
    }
}

namespace EPiServer.Web.Mvc.Html
{
    public static class EditAttributeExtensions
    {
        /// <summary>
        /// The attribute that marks an element as the editable view of a property.
        /// </summary>
        public static MvcHtmlString EditAttributes(this HtmlHelper html, string propertyName) =>
            new MvcHtmlString($"data-epi-property-name=\"{HttpUtility.HtmlAttributeEncode(propertyName)}\"");
    }
}

namespace EPiServer.Editor
{
    public static class PageEditing
    {
        /// <summary>
        /// Builds the address from the reference alone, so 5_2 gives /5_2?editmode=true. The CMS's
        /// method points into its edit UI instead.
        /// </summary>
        public static string GetEditUrl(ContentReference contentLink) => $"/{contentLink}?editmode=true";
    }
}

namespace EPiServer.PlugIn
{
    public enum PlugInArea
    {
        None = 0,
        AdminMenu = 1
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public PlugInArea Area { get; set; }
        public string Url { get; set; }
        public string DisplayName { get; set; }
    }
}

namespace EPiServer.Security
{
    public class PrincipalInfo
    {
        public PrincipalInfo(IPrincipal principal)
        {
            Principal = principal;
        }

        public static PrincipalInfo Current => new PrincipalInfo(HttpContext.Current?.User ?? Thread.CurrentPrincipal);

        public IPrincipal Principal { get; }

        public IList<string> RoleList => ((Principal as ClaimsPrincipal)?.Identities.SelectMany(i => i.FindAll(i.RoleClaimType)).Select(c => c.Value) ?? Enumerable.Empty<string>()).ToList();
    }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentTypeAttribute : Attribute
    {
        public string GUID { get; set; }
        public string DisplayName { get; set; }
        public bool AvailableInEditMode { get; set; } = true;
        public string GroupName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CultureSpecificAttribute : Attribute
    {
    }
}

namespace EPiServer.Shell
{
    public static class Paths
    {
        public static string ToResource(Type typeInModuleAssembly, string moduleRelativeResourcePath) =>
            $"~/modules/{typeInModuleAssembly.Assembly.GetName().Name}/{moduleRelativeResourcePath}";
    }
}

namespace EPiServer.Shell.Services.Rest
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RestStoreAttribute : Attribute
    {
        public RestStoreAttribute(string storeName)
        {
            StoreName = storeName;
        }

        public string StoreName { get; }
    }

    public abstract class RestControllerBase : Controller
    {
        protected ActionResult Rest(object data) => new JsonResult { Data = data, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
    }

    /// <summary>
    /// Answers a store's route: runs the store's action named by the request's HTTP method.
    /// </summary>
    internal class RestStoreHandler : IRouteHandler, IHttpHandler
    {
        private readonly Type _store;
        private readonly RequestContext _requestContext;

        public RestStoreHandler(Type store, RequestContext requestContext = null)
        {
            _store = store;
            _requestContext = requestContext;
        }

        public bool IsReusable => false;

        public IHttpHandler GetHttpHandler(RequestContext requestContext) => new RestStoreHandler(_store, requestContext);

        public void ProcessRequest(HttpContext context)
        {
            var method = context.Request.HttpMethod.ToLowerInvariant();
            _requestContext.RouteData.Values["action"] = char.ToUpperInvariant(method[0]) + method.Substring(1);
            ((IController)Activator.CreateInstance(_store)).Execute(_requestContext);
        }
    }
}

namespace EPiServer.Cms.Shell
{
    /// <summary>
    /// The edit UI's module: routes each [RestStore] class of the modules' assemblies under
    /// modules/{assembly name}/stores/{store name}/.
    /// </summary>
    [InitializableModule]
    [ModuleDependency(typeof(Web.InitializationModule))]
    public class InitializableModule : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            foreach (var store in context.Assemblies.SelectMany(ContentRepository.LoadableTypes).Where(t => t.IsDefined(typeof(RestStoreAttribute), false)))
            {
                var name = ((RestStoreAttribute)store.GetCustomAttributes(typeof(RestStoreAttribute), false)[0]).StoreName;
                RouteTable.Routes.Add(new Route($"modules/{store.Assembly.GetName().Name}/stores/{name}/{{id}}", new RouteValueDictionary { { "id", "" } }, new RestStoreHandler(store)));
            }
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }

    public static class ContentExtensions
    {
        public static string LanguageBranch(this IContent content) => (content as ILocalizable)?.Language?.Name ?? "";
    }
}

namespace EPiServer.Shell.ViewComposition
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentAttribute : Attribute
    {
    }

    public interface IComponentDefinition
    {
        string WidgetType { get; }
        IList<string> AllowedRoles { get; }
    }

    public abstract class ComponentDefinitionBase : IComponentDefinition
    {
        protected ComponentDefinitionBase(string widgetType)
        {
            WidgetType = widgetType;
        }

        public string WidgetType { get; }
        public string Title { get; set; }
        public IList<string> AllowedRoles { get; } = new List<string>();
    }

    public interface IComponentManager
    {
        IComponentDefinition GetComponentDefinition(string definitionName);
    }

    /// <summary>
    /// The [Component] definitions of the loaded assemblies, by their types' full names.
    /// </summary>
    public class ComponentManager : IComponentManager
    {
        private Dictionary<string, IComponentDefinition> _definitions;

        public IComponentDefinition GetComponentDefinition(string definitionName)
        {
            _definitions = _definitions ?? AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(ContentRepository.LoadableTypes)
                .Where(t => t.IsDefined(typeof(ComponentAttribute), false) && typeof(IComponentDefinition).IsAssignableFrom(t))
                .ToDictionary(t => t.FullName, t => (IComponentDefinition)Activator.CreateInstance(t));
            return _definitions.TryGetValue(definitionName, out var definition) ? definition : null;
        }
    }
}

namespace EPiServer.Shell.ObjectEditing
{
    /// <summary>
    /// What the edit UI knows of a property: its model, owner and attributes, and the editor's
    /// class and settings.
    /// </summary>
    public class ExtendedMetadata
    {
        public string PropertyName { get; set; }
        public Type ContainerType { get; set; }
        public object Model { get; set; }
        public ExtendedMetadata Parent { get; set; }
        public IEnumerable<Attribute> Attributes { get; set; } = Enumerable.Empty<Attribute>();
        public string ClientEditingClass { get; set; }
        public IDictionary<string, object> CustomEditorSettings { get; } = new Dictionary<string, object>();
        public bool IsReadOnly { get; set; }
        public bool IsRequired { get; set; }
    }
}

namespace EPiServer.Shell.ObjectEditing.EditorDescriptors
{
    public enum EditorDescriptorBehavior
    {
        OverrideDefault = 0,
        PlaceLast = 1
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EditorDescriptorRegistrationAttribute : Attribute
    {
        public Type TargetType { get; set; }
        public EditorDescriptorBehavior EditorDescriptorBehavior { get; set; }
    }

    public class EditorDescriptor
    {
        public string ClientEditingClass { get; set; }

        public virtual void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes)
        {
            metadata.ClientEditingClass = ClientEditingClass ?? metadata.ClientEditingClass;
        }
    }
}

namespace EPiServer.Cms.Shell.UI.ObjectEditing
{
    public class ContentDataMetadata : EPiServer.Shell.ObjectEditing.ExtendedMetadata
    {
    }
}
