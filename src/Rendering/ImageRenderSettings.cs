/*
 * Works out how one SingleImage is rendered: the crop box in source pixels, the output size, and
 * extras such as alternate text, CSS class, lazy loading and quality. The constructor applies the
 * image's crop, fits it to the requested proportions and resizes it toward the minimum width and
 * height. Dimensions is recomputed on every read, and the resize and crop methods both read it and
 * change its inputs, so the order of calls changes the result. GetUrl passes the finished settings
 * to the registered IAdaptiveImageUrlBuilder.
 */
using System;
using System.Linq;
using EPiServer.ServiceLocation;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;

namespace BrivoTra.Episerver.AdaptiveImages.Rendering
{
    public class ImageRenderSettings
    {
        /// <summary>
        /// Target output size on each axis. Null means no resize on that axis, and Dimensions
        /// treats it as no limit.
        /// </summary>
        private int? _resizeWidth;
        private int? _resizeHeight;

        public ProgressiveRenderingOption ProgressiveRendering { get; set; } = ProgressiveRenderingOption.Standard;

        public ImageRenderSettings(
            SingleImage singleImage,
            IProportions proportions = null,
            CropSettings cropping = null,
            int minimumWidth = 0,
            int minimumHeight = 0,
            bool thumbnail = false)
        {
            if (!singleImage.IsSet())
            {
                throw new ArgumentException("Image render settings cannot be initialized with an empty image");
            }

            this.Image = singleImage;
            // A crop passed in takes the place of the crop stored on the image.
            this.Cropping = cropping ?? singleImage.GetCropSettings();
            this.Thumbnail = thumbnail;
            this.AlternateText = singleImage.AlternateText;
            
            // A crop that covers exactly the full image does not count as cropped. Proportions are
            // then applied by a fresh Crop rather than by tweaking the existing box.
            if (this.Cropping.HasValue && (this.Cropping.Width != this.Image.Width || this.Cropping.Height != this.Image.Height))
            {
                this.Cropped = true;
            }

            if (proportions != null)
            {
                if (this.Cropped)
                {
                    this.Cropping.TweakTo(proportions);
                }
                else
                {
                    this.Crop(proportions);
                }
            }

            // ResizeToWidth keeps the current ratio, so it changes the height too, which is why
            // the height check comes after it.
            if (this.Dimensions.Width < minimumWidth)
            {
                this.ResizeToWidth(minimumWidth);
            }

            if (this.Dimensions.Height < minimumHeight)
            {
                this.ResizeToHeight(minimumHeight);

                if (this.Dimensions.Width < minimumWidth)
                {
                    // Width is still short after matching the height, so resize by the height that
                    // gives minimumWidth at the current ratio. For example, a minimum width of 600
                    // at ratio 1.5 gives a height of 400.
                    this.ResizeToHeight((int)Math.Round(minimumWidth / this.Proportions.Ratio, 0, MidpointRounding.AwayFromZero));
                }
            }
        }
        
        public SingleImage Image { get; private set; }
        public CropSettings Cropping { get; private set; }
        public Proportions Proportions => this.Dimensions?.Proportions;
        public Orientation Orientation => this.Dimensions?.Orientation ?? Orientation.Portrait;

        public string Title { get; set; }
        [Obsolete("Use AlternateText property instead", false)]
        public string Description { get; set; }
        public string AlternateText { get; set; }
        public string CssClass { get; set; }
        public bool LazyLoad { get; set; }
        public int? Quality { get; set; }

        /// <summary>
        /// Stores the target width and derives the height from the current Dimensions ratio,
        /// rounding halves away from zero. For example, 1000x750 resized to width 400 gives a
        /// height of 400 / 1.333 = 300. If either current dimension is zero, only the width is
        /// stored and Resized stays false.
        /// </summary>
        public ImageRenderSettings ResizeToWidth(int width)
        {
            var originalProportionRatio = this.Dimensions.Width > 0 && this.Dimensions.Height > 0 ? Convert.ToDouble(this.Dimensions.Width) / this.Dimensions.Height : 0;
            _resizeWidth = width;

            if (originalProportionRatio > 0)
            {
                _resizeHeight = (int)Math.Round(width / originalProportionRatio, 0, MidpointRounding.AwayFromZero);
                this.Resized = true;
            }

            return this;
        }

        /// <summary>
        /// Mirror of ResizeToWidth: it stores the height and derives the width as height times the
        /// current ratio.
        /// </summary>
        public ImageRenderSettings ResizeToHeight(int height)
        {
            var originalProportionRatio = this.Dimensions.Width > 0 && this.Dimensions.Height > 0 ? Convert.ToDouble(this.Dimensions.Width) / this.Dimensions.Height : 0;
            _resizeHeight = height;

            if (originalProportionRatio > 0)
            {
                _resizeWidth = (int)Math.Round(height * originalProportionRatio, 0, MidpointRounding.AwayFromZero);
                this.Resized = true;
            }

            return this;
        }

        /// <summary>
        /// Limits the side that leads: a portrait image is resized by height, and any other
        /// orientation by width.
        /// </summary>
        public ImageRenderSettings ResizeToMax(int size)
        {
            if (this.Dimensions.Orientation == Orientation.Portrait)
            {
                this.ResizeToHeight(size);
            }
            else
            {
                this.ResizeToWidth(size);
            }

            return this;
        }

        /// <summary>
        /// A request taller than the current height is ignored.
        /// </summary>
        public ImageRenderSettings CropToHeight(int height, int? offset = null, bool towardsCenter = false)
        {
            if (height > this.Dimensions.Height)
            {
                return this;
            }

            var resizedHeight = height;

            // When resized, the requested height and offset are in output pixels and are scaled to
            // source pixels. For example, an output height of 300 out of 600 on a 1200-high source
            // becomes 600 source pixels.
            if (this.Resized)
            {
                height = (int)Math.Round((double)resizedHeight / this.Dimensions.Height * this.Image.Height, 0);

                if (offset.HasValue)
                {
                    offset = (int)Math.Round((double)offset.Value / this.Dimensions.Height * this.Image.Height, 0);
                }
            }

            // Without an offset the band starts at the top row, or is centred when towardsCenter
            // is set. For example, (1200 - 600) / 2 = 300, using integer division.
            var top = offset ?? (towardsCenter ? ((this.Resized ? this.Image.Height : this.Dimensions.Height) - height) / 2 : 0);
            
            this.Cropping.Top = top;
            this.Cropping.Bottom = top + height;

            if (this.Resized)
            {
                // The output height becomes the requested height, capped at the source height.
                _resizeHeight = Math.Min(resizedHeight, this.Image.Height);
            }

            // A zero Right is treated as unset and widened to the full current width, in source pixels.
            if (this.Cropping.Right == null || this.Cropping.Right == 0)
            {
                this.Cropping.Right = this.Resized ? this.Image.Width : this.Dimensions.Width;
            }

            // An unset Left becomes 0, so the box always has all four edges.
            if (this.Cropping.Left == null)
            {
                this.Cropping.Left = 0;
            }

            this.Cropped = true;

            return this;
        }

        /// <summary>
        /// Mirror of CropToHeight on the horizontal axis, except that a zero Bottom is widened to
        /// the full height in the same way as Right.
        /// </summary>
        public ImageRenderSettings CropToWidth(int width, int? offset = null, bool towardsCenter = false)
        {
            if (width > this.Dimensions.Width)
            {
                return this;
            }

            var resizedWidth = width;

            if (this.Resized)
            {
                width = (int)Math.Round((double)resizedWidth / this.Dimensions.Width * this.Image.Width, 0);

                if (offset.HasValue)
                {
                    offset = (int)Math.Round((double)offset.Value / this.Dimensions.Width * this.Image.Width, 0);
                }
            }

            var left = offset ?? (towardsCenter ? ((this.Resized ? this.Image.Width : this.Dimensions.Width) - width) / 2 : 0);

            this.Cropping.Left = left;
            this.Cropping.Right = left + width;

            if (this.Resized)
            {
                _resizeWidth = Math.Min(resizedWidth, this.Image.Width);
            }

            if (this.Cropping.Bottom == null || this.Cropping.Bottom == 0)
            {
                this.Cropping.Bottom = this.Resized ? this.Image.Height : this.Dimensions.Height;
            }

            if (this.Cropping.Top == null)
            {
                this.Cropping.Top = 0;
            }

            this.Cropped = true;

            return this;
        }

        public ImageRenderSettings CropToMax(int size)
        {
            // Width is cropped first; each step does nothing when the image is already smaller
            // than size.
            CropToWidth(size);
            CropToHeight(size);

            return this;
        }

        /// <summary>
        /// Fits the image to a ratio by trimming the surplus axis from a fresh CropSettings, so any
        /// earlier crop is discarded. The source ratio is compared as an exact double.
        /// </summary>
        public ImageRenderSettings Crop(IProportions proportions, bool towardsCenter = false)
        {
            if (this.Image.Width == 0 || this.Image.Height == 0)
            {
                throw new NotSupportedException("Image cannot have zero width or height");
            }

            var originalProportion = (double)this.Image.Width / this.Image.Height;
            
            if (originalProportion == proportions.Ratio)
            {
                return this;
            }

            this.Cropping = new CropSettings();
            this.Cropped = false;

            // Wider than the target: keep the height and crop the width to ratio times height. For
            // example, 1600x900 fitted to 1.333 keeps 900 and crops the width to 1200. Taller than
            // the target: crop the height to width / ratio instead.
            if (originalProportion > proportions.Ratio)
            {
                // Resized is set only by the resize methods, which set both targets together, so
                // Value is present here.
                var resizedHeight = this.Resized ? _resizeHeight.Value : this.Image.Height;
                var desiredWidth = (int)Math.Round(proportions.Ratio * resizedHeight, 0, MidpointRounding.AwayFromZero);

                this.CropToWidth(desiredWidth, towardsCenter: towardsCenter);
            }
            else
            {
                var resizedWidth = this.Resized ? _resizeWidth.Value : this.Image.Width;
                var desiredHeight = (int)Math.Round(resizedWidth / proportions.Ratio, 0, MidpointRounding.AwayFromZero);

                this.CropToHeight(desiredHeight, towardsCenter: towardsCenter);
            }

            return this;
        }

        public ImageRenderSettings Crop(CropSettings cropSettings, bool relativeToResizedDimensions = false)
        {
            // The box is used as given in source pixels. Otherwise, its width and height and its
            // Left and Top offsets are read as output pixels and converted by the crop methods.
            if (!relativeToResizedDimensions)
            {
                this.Cropping = cropSettings;
            }
            else
            {
                this.CropToWidth(cropSettings.Width, cropSettings.Left);
                this.CropToHeight(cropSettings.Height, cropSettings.Top);
            }
            
            return this;
        }
        
        public string GetUrl()
        {
            // The builder is resolved on each call, so the URL reflects the settings at the time
            // of the call.
            return ServiceLocator.Current.GetInstance<IAdaptiveImageUrlBuilder>().GetImageUrl(this);
        }
        
        public bool Resized { get; protected set; }
        public bool Cropped { get; protected set; }
        public bool Thumbnail { get; protected set; }

        public Dimensions Dimensions
        {
            get
            {
                // Per-axis minimum of the source size, the resize target and the crop size, where
                // an unset value counts as int.MaxValue. For example, source 1600x1200, crop
                // 800x800 and resize 400x300 give 400x300. A target above the source or crop size
                // never raises the result.
                var width = new[] { this.Image.Width, _resizeWidth ?? int.MaxValue, this.Cropping.HasValue ? this.Cropping.Width : int.MaxValue }.Min();
                var height = new[] { this.Image.Height, _resizeHeight ?? int.MaxValue, this.Cropping.HasValue ? this.Cropping.Height : int.MaxValue }.Min();

                return new Dimensions()
                {
                    Width = width,
                    Height = height
                };
            }
        }
    }
}
