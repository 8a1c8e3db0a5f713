/*
 * Registers one DefaultUrlBuilder instance as the IAdaptiveImageUrlBuilder singleton during
 * container configuration, so every resolution returns that same object. Initialize and
 * Uninitialize do nothing.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Delivery;

namespace BrivoTra.Episerver.AdaptiveImages.Initialization
{
    [InitializableModule]
    public class DependenciesInitialization : IConfigurableModule
    {
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IAdaptiveImageUrlBuilder>(new DefaultUrlBuilder());
        }

        public void Initialize(InitializationEngine context)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}
