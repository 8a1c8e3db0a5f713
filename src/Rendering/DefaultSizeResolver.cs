/*
 * Chooses the pixel width to render an image at, never above the maximum width. Without a
 * minimum-size rule, it takes the smallest of the maximum, the current width and the form factor
 * cap. With such a rule, it starts from the rule's minimum, or from the current width when already
 * resized or when rules are ignored. It then caps that start by the source width, the maximum and
 * the form factor cap.
 */
using System;
using System.Linq;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Core;

namespace BrivoTra.Episerver.AdaptiveImages.Rendering
{
    internal class DefaultSizeResolver
    {
        private readonly int _maximumWidth;
        private readonly bool _ignoreSizeConstraints;

        /// <summary>
        /// Nulls fall back to AddonSettings; unless given, ignoring is the opposite of
        /// RenderAccordingToSizeConstraintByDefault.
        /// </summary>
        public DefaultSizeResolver(int? maximumWidth = null, bool? ignoreSizeConstraints = null)
        {
            _maximumWidth = maximumWidth ?? AddonSettings.MaximumWidth;
            _ignoreSizeConstraints = ignoreSizeConstraints ?? !AddonSettings.RenderAccordingToSizeConstraintByDefault;
        }

        internal int GetTargetWidth(ImageRenderSettings imageRenderSettings, ISizeConstraint sizeConstraint, IProportions proportionsConstraint, int? formFactorMaxSize)
        {
            // No size constraints on form factor, getting smallest width out of the image width, the form factor max size and the max size
            if (sizeConstraint == null || sizeConstraint.MinimumWidth == 0 && sizeConstraint.MinimumHeight == 0)
            {
                // With maximum 2000, current width 1600 and cap 992 the result is 992; once the
                // settings are resized the cap is dropped, giving 1600.
                int[] widths;

                // There is no form factor constraint, don't take possible crop into account
                if (imageRenderSettings.Resized || !formFactorMaxSize.HasValue)
                {
                    widths = new int[] { _maximumWidth, imageRenderSettings.Dimensions.Width, };
                }
                else
                {
                    widths = new int[] { _maximumWidth, imageRenderSettings.Dimensions.Width, formFactorMaxSize.Value };
                }

                return widths.Min();
            }

            // Size constraints on form factor
            var originalWidth = imageRenderSettings.Image.Width;
            int renderWidth;

            if (imageRenderSettings.Resized)
            {
                renderWidth = imageRenderSettings.Dimensions.Width;
            }
            else if (!_ignoreSizeConstraints)
            {
                if (sizeConstraint.MinimumWidth > 0)
                {
                    renderWidth = sizeConstraint.MinimumWidth;
                }
                else
                {
                    // Need to calculate the width from the height constraint through the actual crop proportions
                    var renderHeight = sizeConstraint.MinimumHeight;
                    // The width comes from the minimum height through the crop ratio, rounded half
                    // away from zero: height 201 at ratio 1.5 gives 301.5, which rounds to 302.
                    renderWidth = (int) Math.Round(renderHeight * imageRenderSettings.Dimensions.Proportions.Ratio, MidpointRounding.AwayFromZero);
                }
            }
            else
            {
                renderWidth = imageRenderSettings.Dimensions.Width;
            }

            // Once the settings are resized, the form factor cap no longer applies.
            return CalculateTargetWidth(renderWidth, originalWidth, imageRenderSettings.Resized ? null : formFactorMaxSize);
        }

        private int CalculateTargetWidth(int renderWidth, int originalWidth, int? formFactorMaxSize)
        {
            if (formFactorMaxSize.HasValue)
            {
                // Including the source width keeps the result from exceeding the uploaded image.
                return new[] {renderWidth, originalWidth, _maximumWidth, formFactorMaxSize.Value}.Min();
            }

            return new[] {renderWidth, originalWidth, _maximumWidth}.Min();
        }
    }
}
