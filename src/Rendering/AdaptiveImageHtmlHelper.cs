/*
 * Renders image properties of content models as HTML: one img tag for a single image, or a picture
 * element with source tags for the larger form factors of an adaptive image. The expression
 * overloads first find the object that owns the image property, using reflection over the
 * expression's members and the view model. They then read that owner's validation attributes to
 * choose cropping and width, and fill an ImageRenderSettings. The settings-based RenderSingleImage
 * gets the URL from the service-located IAdaptiveImageUrlBuilder and writes the tag, which
 * RenderAdaptiveImage rewrites as text into source elements with media queries.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Mvc;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using EPiServer.Web.Mvc.Html;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Validation;

namespace BrivoTra.Episerver.AdaptiveImages.Rendering
{
    public static class AdaptiveImageHtmlHelper
    {
        /// <summary>
        /// Passes every argument on unchanged to RenderSingleImage, so lazyLoad stays false and
        /// quality stays unset.
        /// </summary>
        [Obsolete("Use RenderSingleImage() instead", false)]
        public static MvcHtmlString RenderImage<TContent, TProperty>(this HtmlHelper<TContent> html, Expression<Func<TContent, TProperty>> expression, int? width = null, int? maximumWidth = null, bool ignoreConstraints = false, string altText = null, string cssClass = null) 
            where TProperty : SingleImage
        {
            return html.RenderSingleImage(expression, width, maximumWidth, ignoreConstraints, altText, cssClass);
        }

        /// <summary>
        /// Forwards unchanged to the settings-based RenderSingleImage.
        /// </summary>
        [Obsolete("Use RenderSingleImage() instead", false)]
        public static MvcHtmlString RenderImage(this HtmlHelper html, ImageRenderSettings settings)
        {
            return html.RenderSingleImage(settings);
        }

        /// <summary>
        /// Forwards to RenderAdaptiveImage, so lazy loading and the per-form-factor qualities keep
        /// their defaults.
        /// </summary>
        [Obsolete("Use RenderAdaptiveImage() instead", false)]
        public static MvcHtmlString RenderImages<TContent, TProperty>(this HtmlHelper<TContent> html, Expression<Func<TContent, TProperty>> expression, int? largeBreakpoint = null, int? mediumBreakpoint = null, int? largeWidth = null, int? mediumWidth = null, int? smallWidth = null, int? maximumWidth = null, bool ignoreConstraints = false, string altText = null, string cssClass = null)
            where TProperty : AdaptiveImage
        {
            return html.RenderAdaptiveImage(expression, largeBreakpoint, mediumBreakpoint, largeWidth, mediumWidth, smallWidth, maximumWidth, ignoreConstraints, altText, cssClass);
        }

        /// <summary>
        /// Finds the image and its owner from the expression and crops by the image's own crop or
        /// the owner's proportions rule. It then picks a width: an explicit width if given, else
        /// DefaultSizeResolver capped by the form factor width. Last it applies quality, alt text,
        /// class and lazy loading before rendering. Returns an empty string when the image is not
        /// set, and throws when the expression's last member is not a property.
        /// </summary>
        public static MvcHtmlString RenderSingleImage<TContent, TProperty>(this HtmlHelper<TContent> html, Expression<Func<TContent, TProperty>> expression, int? width = null, int? maximumWidth = null, bool ignoreConstraints = false, string altText = null, string cssClass = null, bool lazyLoad = false, int? quality = null)
            where TProperty : SingleImage
        {
            // members[0] is used as the image property itself, members[1] as the member that holds
            // it, and members[2] as the member above that.
            var members = expression.GetMembers().ToArray();
            object parent = null;
            AdaptiveImage parentAdaptiveImage = null;

            // For a nested path, the owner is first sought as a view-model property named like
            // members[1], then like members[2]. A match sets parent to that property's value,
            // which may itself be an AdaptiveImage. A one-member path such as m => m.Image makes
            // the model itself the owner.
            if (members.Length > 1)
            {
                var parentPropertyInfo = members[1] as PropertyInfo;
                if (parentPropertyInfo != null)
                {
                    if (parent?.GetType()?.GetProperty(parentPropertyInfo.Name) != null || html.ViewData.Model?.GetType()?.GetProperty(parentPropertyInfo.Name) != null)
                        parent = parentPropertyInfo.GetValue(parent ?? html.ViewData.Model);
                    else if (parent is AdaptiveImage && members.Length > 2)
                    {
                        var childPropertyInfo = members[2] as PropertyInfo;
                        if (childPropertyInfo != null)
                            parent = childPropertyInfo.GetValue(parent ?? html.ViewData.Model);
                    }
                    else if (members.Length > 2)
                    {
                        var childPropertyInfo = members[2] as PropertyInfo;
                        if (childPropertyInfo != null)
                        {
                            if (parent?.GetType()?.GetProperty(childPropertyInfo.Name) != null || html.ViewData.Model?.GetType()?.GetProperty(childPropertyInfo.Name) != null)
                                parent = childPropertyInfo.GetValue(parent ?? html.ViewData.Model);
                        }
                    }
                }
            }
            else parent = html.ViewData.Model;

            // When reflection found nothing, or found an AdaptiveImage (so the image is one of its
            // form factors), the owner comes from evaluating the expression without its last
            // member through MVC model metadata.
            if (parent == null || parent is AdaptiveImage)
            {
                // The cast requires the body to be a member access; its inner expression becomes a
                // lambda that returns the owner.
                var parentExpression = Expression.Lambda<Func<TContent, object>>(((MemberExpression)expression.Body).Expression, expression.Parameters[0]);
                var metaData = ModelMetadata.FromLambdaExpression(parentExpression, html.ViewData);
                var value = metaData.Model;

                // Model is derived from T1 | T1.T2 | T1.T2.T3. If T3 is an image, ugly check on whether the Model is the T3 object. If so, override
                if (value is AdaptiveImage)
                {
                    parentAdaptiveImage = (AdaptiveImage)value;
                    // The compiled lambda's closure holds captured values, and its first constant
                    // is taken as the object the path started from, for example a local variable
                    // the view captured.
                    parent = (parentExpression.Compile().Target as System.Runtime.CompilerServices.Closure)?.Constants?.FirstOrDefault();

                    // If the member above the adaptive image is a field on that constant, the
                    // field's value becomes the owner, so rules are read from the type that
                    // declares the adaptive image. Otherwise the view model is used.
                    if (parent != null && members.Length > 2 && members[2] is FieldInfo fieldInfo)
                    {
                        if (parent.GetType().GetField(fieldInfo.Name) != null)
                            parent = fieldInfo.GetValue(parent);
                    }
                    else parent = html.ViewData.Model;
                }
                else parent = value;
            }

            var propertyInfo = members[0] as PropertyInfo;
            if (propertyInfo == null) throw new Exception("Expression does not map to a property");

            // Reads the form factor image from the AdaptiveImage when one was found, otherwise
            // from the owner.
            var image = parentAdaptiveImage != null ? (SingleImage)propertyInfo.GetValue(parentAdaptiveImage) : (SingleImage) propertyInfo.GetValue(parent);
            // An unset image gives empty markup instead of an img tag with no source.
            if (!image.IsSet()) return new MvcHtmlString("");

            var settings = new ImageRenderSettings(image, null, null, 0, 0, false);
            ProportionsAttribute proportionsConstraint = null;
            SizeAttribute sizeConstraint = null;

            // ignoreConstraints skips all cropping; only the width step and the options below
            // still apply.
            if (!ignoreConstraints)
            {
                CropSettings cropSettings = image.GetCropSettings();
                
                // For part of an adaptive image, rules are keyed by the adaptive property's name
                // plus the form factor. Enum.Parse here is case-sensitive and throws if the image
                // property name is not a FormFactor member.
                if (parentAdaptiveImage != null)
                {
                    proportionsConstraint = parent.GetValidationAttribute<ProportionsAttribute>(members[1].Name, (FormFactor)Enum.Parse(typeof(FormFactor), propertyInfo.Name));
                    sizeConstraint = parent.GetValidationAttribute<SizeAttribute>(members[1].Name, (FormFactor)Enum.Parse(typeof(FormFactor), propertyInfo.Name));
                }
                else
                {
                    proportionsConstraint = parent.GetValidationAttribute<ProportionsAttribute>(propertyInfo.Name);
                    sizeConstraint = parent.GetValidationAttribute<SizeAttribute>(propertyInfo.Name);
                }

                // If property has crop settings and those differ from image, crop per those settings (and constrain those if needed)
                if (cropSettings.HasValue && cropSettings.WouldAffectImage(image))
                {
                    if (proportionsConstraint != null)
                    {
                        // Property constraint is more specific and overrides asset (if property constraint is set)
                        cropSettings.TweakTo(proportionsConstraint);
                    }

                    settings.Crop(cropSettings, false);
                }
                else if (proportionsConstraint != null)
                {
                    // Crop settings aren't applicable on this image, try with proportions from the constraint instead
                    settings.Crop(proportionsConstraint, false);
                }
            }


            // An explicit width is applied as given, bypassing DefaultSizeResolver and its caps.
            if (width.HasValue) settings.ResizeToWidth(width.Value);
            else
            {
                // The cap defaults to the large width; Medium and Small parts of an adaptive image
                // take their own configured widths, matched case-insensitively.
                int? formFactorMaxSize = AddonSettings.LargeWidth;

                if (parentAdaptiveImage != null && Enum.TryParse(propertyInfo.Name, true, out FormFactor elementType))
                {
                    switch (elementType)
                    {
                        case FormFactor.Medium:
                            formFactorMaxSize = AddonSettings.MediumWidth;
                            break;
                        case FormFactor.Small:
                            formFactorMaxSize = AddonSettings.SmallWidth;
                            break;
                    }
                }

                // For example, with no size rule, settings not marked resized, maximum 2000,
                // cropped width 1600 and Medium width 992, the target is 992.
                var targetWidth = new DefaultSizeResolver(maximumWidth, ignoreConstraints).GetTargetWidth(settings, sizeConstraint, proportionsConstraint, formFactorMaxSize);

                if (settings.Dimensions.Width != targetWidth)
                    settings.ResizeToWidth(targetWidth);
            }

            // Values outside 0 to 100 are ignored, leaving whatever quality the settings already
            // had.
            if (quality.HasValue && quality >= 0 && quality <= 100)
                settings.Quality = quality.Value;

            // Set manual set parameters
            if (altText != null) settings.AlternateText = altText;
            if (cssClass != null) settings.CssClass = cssClass;
            // Always assigned, so passing false turns lazy loading off.
            settings.LazyLoad = lazyLoad;

            return html.RenderSingleImage(settings);
        }

        /// <summary>
        /// Turns finished settings into an img tag, resolving the URL builder from the service
        /// locator on each call. A blank URL gives null markup, which renders as nothing.
        /// </summary>
        public static MvcHtmlString RenderSingleImage(this HtmlHelper html, ImageRenderSettings settings)
        {
            var adaptiveImageUrlBuilder = ServiceLocator.Current.GetInstance<IAdaptiveImageUrlBuilder>();
            var imageUrl = adaptiveImageUrlBuilder.GetImageUrl(settings);

            if (string.IsNullOrWhiteSpace(imageUrl))
                return new MvcHtmlString(null);

            // TagBuilder.ToString() uses normal render mode and yields "<img ...></img>"; the text
            // rewriting in RenderAdaptiveImage depends on that exact form.
            var tag = new TagBuilder("img");
            if (!string.IsNullOrWhiteSpace(settings.Title)) tag.MergeAttribute("title", settings.Title);
            // alt is always written, empty when no text is set, while title and class are left out
            // when blank.
            tag.MergeAttribute("alt", settings.AlternateText ?? "");
            if (!string.IsNullOrWhiteSpace(settings.CssClass)) tag.MergeAttribute("class", settings.CssClass);

            tag.MergeAttribute("src", imageUrl);
            // Adds the browser's native loading="lazy" hint.
            if (settings.LazyLoad) tag.MergeAttribute("loading", "lazy");

            return new MvcHtmlString(tag.ToString());
        }

        /// <summary>
        /// Renders an AdaptiveImage property as a picture element. Each set form factor is cropped,
        /// sized and rendered through RenderSingleImage; Large and Medium become source elements
        /// with media queries, and other form factors stay img tags. Breakpoint and width arguments
        /// override AddonSettings, unset form factors are left out, and null markup results when no
        /// form factor is set.
        /// </summary>
        public static MvcHtmlString RenderAdaptiveImage<TContent, TProperty>(this HtmlHelper<TContent> html, Expression<Func<TContent, TProperty>> expression, int? largeBreakpoint = null, int? mediumBreakpoint = null, int? largeWidth = null, int? mediumWidth = null, int? smallWidth = null, int? maximumWidth = null, bool ignoreConstraints = false, string altText = null, string cssClass = null, bool lazyLoad = false, int? largeQuality = null, int? mediumQuality = null, int? smallQuality = null) 
            where TProperty : AdaptiveImage
        {
            var members = expression.GetMembers().ToArray();
            object parent = null;

            // The owner is a view-model property named like members[1], else the value of the
            // expression without its last member, read through model metadata. A one-member path
            // makes the model the owner.
            if (members.Length > 1)
            {
                var parentPropertyInfo = members[1] as PropertyInfo;
                if (parentPropertyInfo != null)
                {
                    if (parent?.GetType()?.GetProperty(parentPropertyInfo.Name) != null || html.ViewData.Model?.GetType()?.GetProperty(parentPropertyInfo.Name) != null)
                        parent = parentPropertyInfo.GetValue(parent ?? html.ViewData.Model);
                }

                if (parent == null)
                {
                    var parentExpression = Expression.Lambda<Func<TContent, object>>(((MemberExpression)expression.Body).Expression, expression.Parameters[0]);
                    var metaData = ModelMetadata.FromLambdaExpression(parentExpression, html.ViewData);
                    parent = metaData.Model;
                }
            }
            else parent = html.ViewData.Model;

            var propertyInfo = members[0] as PropertyInfo;
            if (propertyInfo == null) throw new Exception("Expression does not map to a property");

            // The owner must have a property named like the image property; otherwise rendering
            // stops with NotSupportedException.
            if (parent?.GetType()?.GetProperty(propertyInfo.Name) == null) throw new NotSupportedException("Invalid expression, unable to resolve adaptive image or its parent");
            var image = propertyInfo.GetValue(parent);

            var markup = new StringBuilder();
            // Enum.GetValues returns values in numeric order, so the markup follows FormFactor's
            // numbering.
            foreach (FormFactor formFactorImageType in Enum.GetValues(typeof(FormFactor)))
            {
                if (formFactorImageType == FormFactor.All) continue;

                // Relies on the adaptive image type having a property named after each FormFactor
                // value other than All.
                var property = image.GetType().GetProperty(formFactorImageType.ToString());
                var singleImage = (SingleImage)property.GetValue(image);

                if (singleImage.IsSet())
                {
                    var settings = new ImageRenderSettings(singleImage, null, null, 0, 0, false);
                    settings.LazyLoad = lazyLoad;

                    ProportionsAttribute proportionsConstraint = null;
                    SizeAttribute sizeConstraint = null;

                    if (!ignoreConstraints)
                    {
                        CropSettings cropSettings = singleImage.GetCropSettings();
                        // Rules are keyed by the adaptive property's name and the current form
                        // factor, so each part can carry its own size and proportions.
                        sizeConstraint = parent.GetValidationAttribute<SizeAttribute>(propertyInfo.Name, formFactorImageType);
                        proportionsConstraint = parent.GetValidationAttribute<ProportionsAttribute>(propertyInfo.Name, formFactorImageType);

                        // If property has crop settings and those differ from image, crop per those settings (and constrain those if needed)
                        if (cropSettings.HasValue && cropSettings.WouldAffectImage(singleImage))
                        {
                            if (proportionsConstraint != null)
                            {
                                // Property constraint is more specific and overrides asset (if property constraint is set)
                                cropSettings.TweakTo(proportionsConstraint);
                            }

                            settings.Crop(cropSettings, false);
                        }
                        else if (proportionsConstraint != null)
                        {
                            // Crop settings aren't applicable on this image, try with proportions from the constraint instead
                            settings.Crop(proportionsConstraint, false);
                        }
                    }

                    var sizeResolver = new DefaultSizeResolver(maximumWidth, ignoreConstraints);
                    var setWidth = 0;
                    int? quality = null;

                    switch (formFactorImageType)
                    {
                        case FormFactor.Large:
                            // An explicit width resizes first; the resolver is still consulted
                            // afterwards and may change the width again.
                            if (largeWidth.HasValue) settings.ResizeToWidth(largeWidth.Value);
                            setWidth = sizeResolver.GetTargetWidth(settings, sizeConstraint, proportionsConstraint, AddonSettings.LargeWidth);

                            if (largeQuality.HasValue && largeQuality >= 0 && largeQuality <= 100)
                                quality = largeQuality.Value;
                            break;
                        case FormFactor.Medium:
                            if (mediumWidth.HasValue) settings.ResizeToWidth(mediumWidth.Value);
                            // Medium is capped just below the large breakpoint when one is given
                            // (largeBreakpoint 1024 gives 1023), otherwise by the configured
                            // medium width. Small does the same with mediumBreakpoint minus one.
                            setWidth = sizeResolver.GetTargetWidth(settings, sizeConstraint, proportionsConstraint, largeBreakpoint != null ? largeBreakpoint - 1 : (int?)AddonSettings.MediumWidth);

                            if (mediumQuality.HasValue && mediumQuality >= 0 && mediumQuality <= 100)
                                quality = mediumQuality.Value;
                            break;
                        case FormFactor.Small:
                            if (smallWidth.HasValue) settings.ResizeToWidth(smallWidth.Value);
                            setWidth = sizeResolver.GetTargetWidth(settings, sizeConstraint, proportionsConstraint, mediumBreakpoint != null ? mediumBreakpoint - 1 : (int?)AddonSettings.SmallWidth);

                            if (smallQuality.HasValue && smallQuality >= 0 && smallQuality <= 100)
                                quality = smallQuality.Value;
                            break;
                    }

                    // Assigned for every part, so an absent or out-of-range quality leaves null
                    // here.
                    settings.Quality = quality;

                    // A zero result is ignored, and resizing happens only when the width actually
                    // changes.
                    if (setWidth > 0 && setWidth != settings.Dimensions.Width)
                        settings.ResizeToWidth(setWidth);

                    // Set manual set parameters
                    if (altText != null) settings.AlternateText = altText;

                    // With a large breakpoint of 1024, '<img alt="" src="u"></img>' becomes
                    // '<source alt="" srcset="u" media="(min-width: 1024px)" />'. The Replace
                    // order matters: the closing tag must become " />" before "/>" gets the media
                    // attribute.
                    switch (formFactorImageType)
                    {
                        case FormFactor.Large:
                            markup.AppendLine(html.RenderSingleImage(settings).ToHtmlString().Replace("src=", "srcset=").Replace("<img ", "<source ").Replace("></img>", " />").Replace("/>", string.Format("media=\"(min-width: {0}px)\" />", largeBreakpoint ?? AddonSettings.LargeBreakpoint)));
                            break;
                        case FormFactor.Medium:
                            // Medium's query runs from the medium breakpoint to one pixel below
                            // the large one; 768 and 1024 give "(min-width: 768px) and (max-width:
                            // 1023px)".
                            markup.AppendLine(html.RenderSingleImage(settings).ToHtmlString().Replace("src=", "srcset=").Replace("<img ", "<source ").Replace("></img>", " />").Replace("/>", string.Format("media=\"(min-width: {0}px) and (max-width: {1}px)\" />", mediumBreakpoint ?? AddonSettings.MediumBreakpoint, (largeBreakpoint ?? (AddonSettings.LargeBreakpoint)) -1)));
                            break;
                        default:
                            // Other form factors, such as Small, stay as an img tag, which the
                            // picture element uses as its fallback.
                            markup.AppendLine(html.RenderSingleImage(settings).ToHtmlString());
                            break;
                    }
                }
            }

            var picture = markup.ToString();
            if (string.IsNullOrWhiteSpace(picture)) return new MvcHtmlString(null);

            // cssClass goes on the picture wrapper, not on the inner tags. EditAttributes adds
            // EPiServer's on-page editing attributes for the property.
            var cssClassTag = cssClass != null ? "class=\"" + cssClass + "\" " : "";
            return new MvcHtmlString(String.Format("<picture {0}{1}>{2}</picture>", cssClassTag, html.EditAttributes(propertyInfo.Name), picture));
        }

        /// <summary>
        /// Reads the constraints declared on the image property itself, members[0].
        /// </summary>
        internal static ImageConstraints GetImageConstraints<TContent, TProperty>(this HtmlHelper<TContent> html, Expression<Func<TContent, TProperty>> expression)
        {
            var members = expression.GetMembers().ToArray();
            return (members[0] as PropertyInfo).GetImageConstraints();
        }
    }
}
