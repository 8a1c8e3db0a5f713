/*
 * Checks the rules applied to image properties when pages are published or validated: minimum
 * width and proportions per form factor, measured on the crop when there is one; lax handling of
 * images unchanged since publishing; and required images, alternate text and form factors. A
 * failed publish surfaces as a ValidationException whose message holds every error.
 * AdaptiveImageValidator is also called directly to inspect the severity of each finding.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using BrivoTra.Episerver.AdaptiveImages.Configuration;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Validation;
using EPiServer.Validation;
using Xunit;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    public class ValidationTests
    {
        [Fact]
        public void Publishing_RefusesALargeImageBelowItsSize_WithTheLanguageFilesMessage()
        {
            var page = Site.NewPage<ArticlePage>();
            // B is 800x1200, too narrow and too tall for the large form factor.
            page.Hero = new AdaptiveImage(Site.B.ContentLink);

            var error = Assert.Throws<ValidationException>(() => Site.Repository.Publish(page));
            Assert.Contains("The image for large screens must be at least 1200 pixels wide.", error.Message);
            Assert.Contains("The image for large screens must have the proportions 16:9.", error.Message);
            // No message about the medium form factor is expected.
            Assert.DoesNotContain("medium", error.Message);

            page.Hero = new AdaptiveImage(Site.A.ContentLink);
            // A, at 1600x900, meets both rules.
            Assert.NotNull(Site.Repository.Publish(page));
        }

        [Fact]
        public void LaxValidation_OnlyWarnsForAnImageUnchangedSincePublished()
        {
            var page = Site.NewPage<ArticlePage>();
            page.Hero = new AdaptiveImage(Site.B.ContentLink);
            // Publishing without validation stores the failing image, giving a published version
            // to compare the draft against.
            Site.Repository.Publish(page, validate: false);
            var draft = (ArticlePage)page.CreateWritableClone();

            // The setting is static, so finally resets it for the other tests.
            AddonSettings.LaxValidationOfPublishedImages = true;
            try
            {
                // While the large image matches its published state, every finding is only a
                // warning.
                Assert.All(new AdaptiveImageValidator().Validate(draft), e => Assert.Equal(ValidationErrorSeverity.Warning, e.Severity));

                // Changing the crop makes the image differ from the published one, so errors are
                // raised again.
                draft.Hero.Large.Top = 0.1;
                Assert.Contains(new AdaptiveImageValidator().Validate(draft), e => e.Severity == ValidationErrorSeverity.Error);
            }
            finally
            {
                AddonSettings.LaxValidationOfPublishedImages = false;
            }
        }

        [Fact]
        public void CroppedImage_IsMeasuredByItsCrop()
        {
            var page = Site.NewPage<ArticlePage>();
            page.Hero = new AdaptiveImage(Site.A.ContentLink);
            // Right at 0.5 leaves 800x900 of A, which is below 1200 wide and no longer 16:9.
            page.Hero.Large.Right = 0.5;

            var errors = new AdaptiveImageValidator().Validate(page).Select(e => e.ErrorMessage).ToList();
            Assert.Contains("The cropped image for large screens must be at least 1200 pixels wide.", errors);
            Assert.Contains("The cropped image for large screens must have the proportions 16:9.", errors);
        }

        [Fact]
        public void RequiredImage_ReportsAMissingImage_MissingAlternateText_AndMissingFormFactors()
        {
            var page = Site.NewPage<RequiredPage>();

            // An empty page fails for the teaser and for the large and small form factors; medium
            // is not listed.
            var error = Assert.Throws<ValidationException>(() => Site.Repository.Publish(page));
            Assert.Contains("Required property: Teaser", error.Message);
            Assert.Contains("\"Hero\" requires images for: Large screens, Small screens", error.Message);

            page.Teaser = new SingleImage(Site.A.ContentLink);
            page.Hero.Large = new SingleImage(Site.A.ContentLink);
            error = Assert.Throws<ValidationException>(() => Site.Repository.Publish(page));
            // With an image but no alternate text, the teaser is still reported as a missing
            // required property.
            Assert.Contains("Required property: Teaser", error.Message);
            Assert.Contains("\"Hero\" requires images for: Small screens", error.Message);

            page.Teaser.AlternateText = "A";
            // Reusing the large image instance is enough to satisfy the small form factor.
            page.Hero.Small = page.Hero.Large;
            Assert.NotNull(Site.Repository.Publish(page));
        }
    }
}
