using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Rendering;
using Xunit;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    public class RenderingTests
    {
        [Fact]
        public void ImageRenderSettings_CropsAnUncroppedImageToTheGivenProportions()
        {
            var image = new SingleImage { Id = "a", Provider = "episerver", Width = 1600, Height = 900 };

            var settings = new ImageRenderSettings(image, new Proportions(1, 1));
            Assert.Equal(900, settings.Dimensions.Width);
            Assert.Equal(900, settings.Dimensions.Height);

            settings.ResizeToWidth(150);
            Assert.Equal(150, settings.Dimensions.Width);
            Assert.Equal(150, settings.Dimensions.Height);
        }
    }
}
