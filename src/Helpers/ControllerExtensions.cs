/*
 * Resolves the ImageConstraints for an adaptive image property while a child action renders,
 * reading from the ViewData of the parent action. It tries four sources in order: a cached
 * "constraints" entry in ViewData, a property on the model metadata's container type, a content
 * item loaded from a posted "id", and the content of the current route. If all four fail, it logs
 * a warning and returns null. The property name comes from the posted "propertyName" form field,
 * else from the model metadata. The loader and route helper are resolved from the service locator
 * once, when the class first loads.
 */
using System;
using System.Web.Mvc;
using System.Reflection;
using EPiServer.ServiceLocation;
using EPiServer;
using EPiServer.Core;
using EPiServer.Web.Routing;
using BrivoTra.Episerver.AdaptiveImages.Core;
using EPiServer.Logging;

namespace BrivoTra.Episerver.AdaptiveImages.Helpers
{
    internal static class ControllerExtensions
    {
        private static readonly ILogger _logger = LogManager.GetLogger();
        private static readonly IContentLoader _contentLoader = ServiceLocator.Current.GetInstance<IContentLoader>();
        private static readonly IPageRouteHelper _pageRouteHelper = ServiceLocator.Current.GetInstance<IPageRouteHelper>();

        /// <summary>
        /// ParentActionViewContext is only set when the controller runs as a child action, so this
        /// and the method below depend on being called from one.
        /// </summary>
        public static ViewDataDictionary GetParentViewData(this Controller controller)
        {
            return controller.ControllerContext.ParentActionViewContext.ViewData;
        }

        public static ImageConstraints GetImageConstraintsFromContext(this Controller controller)
        {
            var viewData = controller.ControllerContext.ParentActionViewContext.ViewData;

            // Normally, the image constraints are cached in the ViewData
            if (viewData["constraints"] is ImageConstraints cachedConstraints)
            {
                return cachedConstraints;
            }

            // A camel-cased posted name such as "mainImage" becomes "MainImage", so it matches the
            // C# property name used in the reflection lookups below.
            var propertyName = controller.Request.Form["propertyName"];
            if (!string.IsNullOrEmpty(propertyName) && char.IsLower(propertyName[0]))
            {
                propertyName = propertyName.Substring(0, 1).ToUpper() + propertyName.Substring(1);
            }

            // Falls back to the metadata's property name when the form carries no usable name, for
            // example on a normal render rather than a preview post.
            if (string.IsNullOrWhiteSpace(propertyName))
            {
                propertyName = viewData.ModelMetadata.PropertyName;
            }

            var memberInfo = viewData.ModelMetadata.ContainerType
                .GetProperty(propertyName);
            
            // This will be null for blocks, in that case we go on to the code below
            if (memberInfo != null)
            {
                return memberInfo.GetImageConstraints();
            }

            ImageConstraints constraints = null;

            // Backup from CustomResizeController, we send id in the json post when reload preview
            var jsonId = controller.Request.Form["id"];

            if (jsonId != null && !string.IsNullOrWhiteSpace(jsonId))
            {
                var content = _contentLoader.Get<IContent>(ContentReference.Parse(jsonId));
                var property = content.GetType().GetProperty(propertyName);

                if (property != null)
                {
                    constraints = content.GetImageConstraints(propertyName);
                }
            }

            // Get constraints from current context (page type)
            if (constraints == null && _pageRouteHelper.Content?.GetType().GetProperty(propertyName) != null)
            {
                constraints = _pageRouteHelper
                    .Content.GetImageConstraints(propertyName);
            }

            if (constraints == null)
            {
                _logger.Warning("Unable to resolve image constraints for AdaptiveImage property");
            }

            // Can be null, so callers must handle a missing result.
            return constraints;
        }
    }
}
