// Stand-in for the CMS's API: the service locator, the initialization engine that runs the
// [InitializableModule] classes of the given assemblies and registers their content types, logging
// and localization.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Initialization;
using EPiServer.Globalization;
using EPiServer.ServiceLocation;

namespace EPiServer.ServiceLocation
{
    public interface IServiceLocator
    {
        T GetInstance<T>();
        bool TryGetExistingInstance<T>(out T instance);
    }

    public static class ServiceLocator
    {
        public static IServiceLocator Current { get; private set; }

        public static void SetLocator(IServiceLocator locator) => Current = locator;
    }

    /// <summary>
    /// Holds one instance per service type.
    /// </summary>
    public class ServiceContainer : IServiceLocator
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public ServiceContainer AddSingleton<T>(T instance)
        {
            _instances[typeof(T)] = instance;
            return this;
        }

        public T GetInstance<T>() => _instances.TryGetValue(typeof(T), out var instance)
            ? (T)instance
            : throw new InvalidOperationException($"No instance of '{typeof(T)}' is registered");

        public bool TryGetExistingInstance<T>(out T instance)
        {
            var found = _instances.TryGetValue(typeof(T), out var value);
            instance = found ? (T)value : default(T);
            return found;
        }

        /// <summary>
        /// Creates a type through its first public constructor, taking each parameter from the
        /// container, or its default value where none is registered.
        /// </summary>
        public object CreateInstance(Type type)
        {
            // Picks the constructor with the fewest parameters, not the first one. A parameter
            // that is neither registered nor has a default gets null, where the CMS's container
            // fails on a dependency it cannot resolve.
            var constructor = type.GetConstructors().OrderBy(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters()
                .Select(p => _instances.TryGetValue(p.ParameterType, out var value) ? value : (p.HasDefaultValue ? p.DefaultValue : null))
                .ToArray());
        }
    }

    public class ServiceConfigurationContext
    {
        public ServiceConfigurationContext(ServiceContainer services)
        {
            Services = services;
        }

        public ServiceContainer Services { get; }
    }

    public interface IConfigurableModule : Framework.IInitializableModule
    {
        void ConfigureContainer(ServiceConfigurationContext context);
    }
}

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies)
        {
            Dependencies = dependencies;
        }

        public Type[] Dependencies { get; }
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
    }
}

namespace EPiServer.Framework.Initialization
{
    /// <summary>
    /// Finds the modules of the CMS and of the given assemblies, orders each after the modules it
    /// depends on, lets them configure one container, then initializes them in that order.
    /// </summary>
    public class InitializationEngine
    {
        private readonly List<IInitializableModule> _modules = new List<IInitializableModule>();

        public InitializationEngine(params Assembly[] assemblies)
        {
            Assemblies = new[] { typeof(InitializationEngine).Assembly }.Concat(assemblies).Distinct().ToList();
            var allTypes = Assemblies.SelectMany(ContentRepository.LoadableTypes).ToList();
            var types = allTypes
                .Where(t => t.IsDefined(typeof(InitializableModuleAttribute), false) && typeof(IInitializableModule).IsAssignableFrom(t))
                .ToList();
            var ordered = new List<Type>();

            void Visit(Type type)
            {
                if (ordered.Contains(type))
                {
                    return;
                }

                foreach (var dependency in type.GetCustomAttributes<ModuleDependencyAttribute>().SelectMany(a => a.Dependencies).Where(types.Contains))
                {
                    Visit(dependency);
                }

                ordered.Add(type);
            }

            types.ForEach(Visit);
            _modules.AddRange(ordered.Select(t => (IInitializableModule)Activator.CreateInstance(t)));

            // The CMS registers content types by their GUIDs, and refuses to start where two types share one.
            var shared = allTypes.Where(t => t.IsDefined(typeof(ContentTypeAttribute), false))
                .GroupBy(t => Guid.Parse(t.GetCustomAttribute<ContentTypeAttribute>().GUID)).FirstOrDefault(g => g.Count() > 1);
            if (shared != null)
            {
                throw new InvalidOperationException($"The content types {string.Join(", ", shared)} share the GUID {shared.Key}");
            }
        }

        public IList<Assembly> Assemblies { get; }

        public ServiceContainer Services { get; } = new ServiceContainer();

        public ServiceLocationHelper Locate => new ServiceLocationHelper(Services);

        /// <summary>
        /// This stub runs only this start-up step. No shown code calls the modules' Uninitialize,
        /// which the CMS's engine calls when the site shuts down.
        /// </summary>
        public void Initialize()
        {
            ServiceLocator.SetLocator(Services);
            var context = new ServiceConfigurationContext(Services);

            foreach (var module in _modules.OfType<IConfigurableModule>())
            {
                module.ConfigureContainer(context);
            }

            _modules.ForEach(m => m.Initialize(this));
        }
    }

    public class ServiceLocationHelper
    {
        private readonly IServiceLocator _locator;

        public ServiceLocationHelper(IServiceLocator locator)
        {
            _locator = locator;
        }

        public IContentEvents ContentEvents() => _locator.GetInstance<IContentEvents>();
    }
}

namespace EPiServer.Framework.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TemplateDescriptorAttribute : Attribute
    {
        public bool Inherited { get; set; }
    }
}

namespace EPiServer.Framework.Localization
{
    [Flags]
    public enum FallbackBehaviors
    {
        None = 0,
        Echo = 1
    }

    /// <summary>
    /// Strings from language files in the CMS's XML format: languages/language[@id] holds one
    /// element per key part, so /a/b names the text of language/a/b. Keys ignore case.
    /// </summary>
    public class LocalizationService
    {
        private readonly Dictionary<string, Dictionary<string, string>> _strings = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        public LocalizationService(IEnumerable<string> files)
        {
            foreach (var language in files.SelectMany(f => XDocument.Load(f).Root.Elements("language")))
            {
                var culture = (string)language.Attribute("id");
                if (!_strings.TryGetValue(culture, out var strings))
                {
                    _strings[culture] = strings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                }

                foreach (var leaf in language.Descendants().Where(e => !e.HasElements))
                {
                    strings["/" + string.Join("/", leaf.AncestorsAndSelf().TakeWhile(e => e != language).Reverse().Select(e => e.Name.LocalName))] = leaf.Value;
                }
            }
        }

        public static LocalizationService Current => ServiceLocator.Current.GetInstance<LocalizationService>();

        public CultureInfo FallbackCulture { get; set; }

        public string GetString(string resourceKey, string fallback) => Find(resourceKey) ?? fallback;

        public string GetString(string resourceKey, FallbackBehaviors fallbackBehavior) =>
            Find(resourceKey) ?? (fallbackBehavior.HasFlag(FallbackBehaviors.Echo) ? resourceKey : null);

        /// <summary>
        /// Looks in the preferred content language, its neutral parent, then the fallback culture.
        /// </summary>
        private string Find(string key)
        {
            var cultures = new[] { ContentLanguage.PreferredCulture, ContentLanguage.PreferredCulture.Parent, FallbackCulture };
            return cultures.Where(c => c != null && _strings.ContainsKey(c.Name))
                .Select(c => _strings[c.Name].TryGetValue(key, out var value) ? value : null)
                .FirstOrDefault(v => v != null);
        }
    }
}

namespace EPiServer.Logging
{
    public interface ILogger
    {
        void Debug(string message);
        void Information(string message);
        void Warning(string message);
        void Error(string message, Exception exception);
    }

    public static class LogManager
    {
        /// <summary>
        /// Each call gives a new logger that writes through System.Diagnostics.Trace, with Debug as
        /// a Trace category. The CMS's LogManager hands out loggers from its configured logging
        /// provider instead.
        /// </summary>
        public static ILogger GetLogger() => new TraceLogger();

        private class TraceLogger : ILogger
        {
            public void Debug(string message) => Trace.WriteLine(message, "Debug");
            public void Information(string message) => Trace.TraceInformation(message);
            public void Warning(string message) => Trace.TraceWarning(message);
            public void Error(string message, Exception exception) => Trace.TraceError(message + ": " + exception);
        }
    }
}

namespace EPiServer.Globalization
{
    public static class ContentLanguage
    {
        private static CultureInfo _preferredCulture;

        /// <summary>
        /// The language content is read in; the UI culture until set.
        /// </summary>
        public static CultureInfo PreferredCulture
        {
            get => _preferredCulture ?? CultureInfo.CurrentUICulture;
            set => _preferredCulture = value;
        }
    }
}
