/*
 * Tests the two editor descriptors, which fill ContentDataMetadata with the client editor class
 * and custom settings taken from property attributes. They also lock parts of the editor when
 * content is edited in a language other than the master. Metadata builds the input the way the
 * edit UI would, and PublishInTwoLanguages provides a published master page and a published
 * Swedish branch. Tests that check the branch set the preferred culture to Swedish before building
 * its metadata.
 */
using System;
using System.Globalization;
using System.Linq;
using BrivoTra.Episerver.AdaptiveImages.Core;
using BrivoTra.Episerver.AdaptiveImages.Models;
using BrivoTra.Episerver.AdaptiveImages.Validation;
using BrivoTra.Episerver.GoogleMapsEditor.Shell;
using EPiServer.Cms.Shell.UI.ObjectEditing;
using EPiServer.Core;
using EPiServer.Globalization;
using EPiServer.Shell.ObjectEditing;
using Xunit;

namespace BrivoTra.Episerver.AdaptiveImages.Tests
{
    public class EditorTests
    {
        /// <summary>
        /// The metadata that the edit UI builds for a property of content.
        /// </summary>
        private static ContentDataMetadata Metadata(IContent content, string propertyName)
        {
            // Looks the property up on the content's runtime type, so attributes declared on
            // ArticlePage or RequiredPage are found; custom attributes are read including
            // inherited ones.
            var property = content.GetType().GetProperty(propertyName);
            return new ContentDataMetadata
            {
                PropertyName = propertyName,
                ContainerType = content.GetType(),
                Model = property.GetValue(content),
                Parent = new ExtendedMetadata { Model = content },
                Attributes = property.GetCustomAttributes(true).OfType<Attribute>()
            };
        }

        private static (ArticlePage master, ArticlePage swedish) PublishInTwoLanguages()
        {
            var page = Site.NewPage<ArticlePage>();
            page.Hero = new AdaptiveImage(Site.A.ContentLink);
            page.Teaser = new SingleImage(Site.A.ContentLink);
            Site.Repository.Publish(page);
            var swedish = Site.Repository.CreateLanguageBranch<ArticlePage>(page.ContentLink, new CultureInfo("sv"));
            Site.Repository.Publish(swedish);
            return (page, swedish);
        }

        [Fact]
        public void AdaptiveImageEditorDescriptor_SetsProportionsSizesAndDisplayNames_AndLocksImagesInOtherLanguages()
        {
            var (master, swedish) = PublishInTwoLanguages();

            var metadata = Metadata(master, "Hero");
            new AdaptiveImageEditorDescriptor(Site.Repository).ModifyMetadata(metadata, metadata.Attributes);
            Assert.Equal("adaptiveimages/widget/editors/adaptiveimage/AdaptiveImageEditor", metadata.ClientEditingClass);
            // The settings mirror the attributes on ArticlePage.Hero. A size with no minimum width
            // adds no key, as the medium check shows.
            Assert.Equal(16, metadata.CustomEditorSettings["proportions_large_x"]);
            Assert.Equal(9, metadata.CustomEditorSettings["proportions_large_y"]);
            Assert.Equal(1200, metadata.CustomEditorSettings["minimum_width_large"]);
            Assert.False(metadata.CustomEditorSettings.ContainsKey("minimum_width_medium"));
            Assert.Equal("Desktop", metadata.CustomEditorSettings["display_name_large"]);
            Assert.Equal("Medium screens", metadata.CustomEditorSettings["display_name_medium"]);
            Assert.Equal("Small screens", metadata.CustomEditorSettings["display_name_small"]);
            // Editing the master language passes no master value to the editor.
            Assert.False(metadata.CustomEditorSettings.ContainsKey("master_language_value"));

            ContentLanguage.PreferredCulture = new CultureInfo("sv");
            metadata = Metadata(swedish, "Hero");
            new AdaptiveImageEditorDescriptor(Site.Repository).ModifyMetadata(metadata, metadata.Attributes);
            // In the branch, the editor receives the master's value as JSON for comparison.
            Assert.Equal(master.Hero.ToJson(), metadata.CustomEditorSettings["master_language_value"]);
            // Images are locked with the string "true" while the alternate text stays editable, so
            // the property as a whole is not read-only.
            Assert.Equal("true", metadata.CustomEditorSettings["readonly_images"]);
            Assert.False(metadata.CustomEditorSettings.ContainsKey("readonly_alternateText"));
            Assert.False(metadata.IsReadOnly);
        }

        [Fact]
        public void SingleImageEditorDescriptor_SetsProportionsAndRequired_AndIsReadOnlyInOtherLanguagesWithoutCultureSpecificImage()
        {
            var (master, swedish) = PublishInTwoLanguages();
            var required = Metadata(Site.NewPage<RequiredPage>(), "Teaser");
            new SingleImageEditorDescriptor(Site.Repository).ModifyMetadata(required, required.Attributes);
            Assert.True(required.IsRequired);
            // Unlike readonly_images, this setting is a boolean true rather than a string.
            Assert.Equal(true, required.CustomEditorSettings["required_alternateText"]);

            var metadata = Metadata(master, "Teaser");
            new SingleImageEditorDescriptor(Site.Repository).ModifyMetadata(metadata, metadata.Attributes);
            Assert.Equal("adaptiveimages/widget/editors/singleimage/SingleImageEditor", metadata.ClientEditingClass);
            Assert.Equal(16, metadata.CustomEditorSettings["proportions_x"]);
            Assert.False(metadata.IsReadOnly);

            ContentLanguage.PreferredCulture = new CultureInfo("sv");
            metadata = Metadata(swedish, "Teaser");
            new SingleImageEditorDescriptor(Site.Repository).ModifyMetadata(metadata, metadata.Attributes);
            // For this single image in the branch, the whole property becomes read-only, not just
            // its image.
            Assert.True(metadata.IsReadOnly);
            Assert.Equal(master.Teaser.ToJson(), metadata.CustomEditorSettings["master_language_value"]);
        }

        [Fact]
        public void EditorDescriptors_RefuseConflictingAttributes()
        {
            var metadata = Metadata(Site.NewPage<ArticlePage>(), "Hero");
            // A SizeAttribute without a form factor conflicts with the explicit Large one, so two
            // sizes apply to Large and the descriptor throws.
            var twoLargeSizes = new Attribute[] { new SizeAttribute(100, 100, FormFactor.Large), new SizeAttribute(200, 200) };
            metadata.Attributes = twoLargeSizes;
            Assert.Throws<NotSupportedException>(() => new AdaptiveImageEditorDescriptor(Site.Repository).ModifyMetadata(metadata, twoLargeSizes));

            metadata = Metadata(Site.NewPage<ArticlePage>(), "Teaser");
            // A single image refuses a size tied to a form factor.
            Assert.Throws<NotSupportedException>(() => new SingleImageEditorDescriptor(Site.Repository).ModifyMetadata(metadata, new Attribute[] { new SizeAttribute(100, 100, FormFactor.Small) }));
        }
    }
}
