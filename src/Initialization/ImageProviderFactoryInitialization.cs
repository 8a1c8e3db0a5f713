/*
 * Registers the Episerver media image provider with the shared ImageProviderFactory at startup,
 * and removes it again by its configured provider name on shutdown. The declared dependency makes
 * this run after DependenciesInitialization has configured the URL builder service.
 */
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Providers;
using BrivoTra.Episerver.AdaptiveImages.Providers.Episerver;

namespace BrivoTra.Episerver.AdaptiveImages.Initialization
{
    [InitializableModule]
    [ModuleDependency(typeof(DependenciesInitialization))]
    public class ImageProviderFactoryInitialization : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
            // Register the core image provider for Episerver media
            ImageProviderFactory.Instance.Register(new EpiserverImageProvider());
        }

        public void Uninitialize(InitializationEngine context)
        {
            ImageProviderFactory.Instance.Remove(AddonSettings.EpiserverImageProviderName);
        }
    }
}
