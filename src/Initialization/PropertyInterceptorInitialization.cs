/*
 * Hooks AdaptiveImage and SingleImage block properties into the CMS content data interceptor
 * handler. Every read or write of such a property then goes through the matching interceptor
 * class. Each public getter and setter forwards to one interceptor instance owned by this module,
 * passing the fixed value type. The handler is resolved in Initialize, which runs after
 * EPiServer.Web.InitializationModule.
 */
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.Core;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using EPiServer.Logging;
using BrivoTra.Episerver.AdaptiveImages.Models;
using EPiServer.SpecializedProperties;

namespace BrivoTra.Episerver.AdaptiveImages.Initialization
{
    [InitializableModule]
    [ModuleDependency(typeof(EPiServer.Web.InitializationModule))]
    public class PropertyInterceptorInitialization : IConfigurableModule
    {
        private static ILogger _logger = LogManager.GetLogger();
        /// <summary>
        /// Both interceptors are created once with the module and reused for every property access;
        /// each resolves its content loader lazily on first use.
        /// </summary>
        private readonly AdaptiveImagePropertyDataInterceptor _adaptiveImagePropertyDataInterceptor = new AdaptiveImagePropertyDataInterceptor();
        private readonly SingleImagePropertyDataInterceptor _singleImagePropertyDataInterceptor = new SingleImagePropertyDataInterceptor();

        /// <summary>
        /// Delegate shapes passed to Use: a getter takes the property block and returns its value,
        /// and a setter takes the block and the incoming object.
        /// </summary>
        public AdaptiveImage AdaptiveImageGetter(PropertyBlock<AdaptiveImage> property) =>
            _adaptiveImagePropertyDataInterceptor.GetValue(property, typeof(AdaptiveImage));

        public void AdaptiveImageSetter(PropertyBlock<AdaptiveImage> propertyData, object data) =>
            _adaptiveImagePropertyDataInterceptor.SetValue(propertyData, typeof(AdaptiveImage), data);

        public SingleImage SingleImageGetter(PropertyBlock<SingleImage> property) =>
            _singleImagePropertyDataInterceptor.GetValue(property, typeof(SingleImage));

        public void SingleImageSetter(PropertyBlock<SingleImage> propertyData, object data) =>
            _singleImagePropertyDataInterceptor.SetValue(propertyData, typeof(SingleImage), data);

        public void ConfigureContainer(ServiceConfigurationContext context)
        {
        }

        public void Initialize(InitializationEngine context)
        {
            _logger.Information("Registering custom interceptors for AdaptiveImage and SingleImage properties...");

            var contentDataInterceptorHandler = ServiceLocator.Current.GetInstance<ContentDataInterceptorHandler>();

            // For selects the property data type to intercept, and Use binds the getter and setter
            // delegates for its value type.
            contentDataInterceptorHandler
                .For<PropertyBlock<AdaptiveImage>>()
                .Use<AdaptiveImage>(AdaptiveImageGetter, AdaptiveImageSetter);

            contentDataInterceptorHandler
                .For<PropertyBlock<SingleImage>>()
                .Use<SingleImage>(SingleImageGetter, SingleImageSetter);
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}
