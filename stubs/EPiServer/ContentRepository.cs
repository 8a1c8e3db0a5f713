// Stand-in for the CMS's API: an in-memory content store with publishing, content types and
// their usages, soft links, content events and the permanent links of content.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reflection;
using EPiServer.Cms.Shell;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Validation;

namespace EPiServer
{
    /// <summary>
    /// The CMS's IContentEvents declares many more events, such as saving, publishing and deleting
    /// content; this stub declares only PublishedContent.
    /// </summary>
    public interface IContentEvents
    {
        event EventHandler<ContentEventArgs> PublishedContent;
    }

    /// <summary>
    /// Stores each piece of content per language. Publishing validates the content as the CMS
    /// does, with the IValidate&lt;IContent&gt; classes of the loaded assemblies and the validation
    /// attributes of its properties, refuses it on errors, stores it, then raises PublishedContent.
    /// </summary>
    public class ContentRepository : IContentLoader, IContentEvents, IPublishedStateAssessor, IContentModelUsage, IContentTypeRepository
    {
        private readonly Dictionary<int, Dictionary<string, IContent>> _content = new Dictionary<int, Dictionary<string, IContent>>();

        public event EventHandler<ContentEventArgs> PublishedContent;

        /// <summary>
        /// New content in a language (its master language), with empty blocks in its block properties.
        /// </summary>
        public T GetDefault<T>(CultureInfo language) where T : ContentData, new()
        {
            var content = new T();
            if (content is ILocalizable localizable)
            {
                localizable.Language = localizable.MasterLanguage = language;
            }

            PropertyDataCollection.Fill(content, ContentReference.EmptyReference, true);
            return content;
        }

        /// <summary>
        /// A writable copy of the master language's content, in another language.
        /// </summary>
        public T CreateLanguageBranch<T>(ContentReference contentLink, CultureInfo language) where T : ContentData, ILocalizable
        {
            var branch = (T)Get<T>(contentLink, Get<T>(contentLink).MasterLanguage).CreateWritableClone();
            branch.Language = language;
            return branch;
        }

        /// <summary>
        /// The CMS's content repository has no Publish method and publishes through Save with a
        /// SaveAction; this stub's Publish validates, gives new content the next free id and a
        /// GUID, stores it under its language and raises PublishedContent.
        /// </summary>
        public ContentReference Publish(IContent content, bool validate = true)
        {
            if (validate)
            {
                var errors = Validate(content).ToList();
                if (errors.Any())
                {
                    throw new ValidationException(string.Join(" ", errors));
                }
            }

            if (ContentReference.IsNullOrEmpty(content.ContentLink))
            {
                content.ContentLink = new ContentReference(_content.Keys.DefaultIfEmpty().Max() + 1);
                content.ContentGuid = content.ContentGuid == Guid.Empty ? Guid.NewGuid() : content.ContentGuid;
            }

            PropertyDataCollection.Fill((ContentData)content, content.ContentLink, true);
            if (!_content.TryGetValue(content.ContentLink.ID, out var languages))
            {
                _content[content.ContentLink.ID] = languages = new Dictionary<string, IContent>();
            }

            languages[content.LanguageBranch()] = content;
            PublishedContent?.Invoke(this, new ContentEventArgs(content));
            return content.ContentLink;
        }

        private static IEnumerable<string> Validate(IContent content)
        {
            var validators = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(LoadableTypes)
                .Where(t => !t.IsAbstract && typeof(IValidate<IContent>).IsAssignableFrom(t))
                .Select(t => (IValidate<IContent>)((ServiceContainer)ServiceLocator.Current).CreateInstance(t));
            var results = new List<ValidationResult>();
            Validator.TryValidateObject(content, new ValidationContext(content), results, true);
            return validators.SelectMany(v => v.Validate(content).ToList())
                .Where(e => e.Severity == ValidationErrorSeverity.Error)
                .Select(e => e.ErrorMessage)
                .Concat(results.Select(r => r.ErrorMessage));
        }

        internal static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public IEnumerable<IContent> List() => _content.Values.SelectMany(l => l.Values);

        /// <summary>
        /// The content in the preferred language where it has one, else in its master language.
        /// </summary>
        public T Get<T>(ContentReference contentLink) where T : IContentData => Get<T>(contentLink, Globalization.ContentLanguage.PreferredCulture);

        public T Get<T>(ContentReference contentLink, CultureInfo language) where T : IContentData
        {
            if (ContentReference.IsNullOrEmpty(contentLink) || !_content.TryGetValue(contentLink.ID, out var languages))
            {
                throw new ContentNotFoundException($"Content with id {contentLink} was not found");
            }

            var content = languages.TryGetValue(language?.Name ?? "", out var found)
                ? found
                : languages.Values.FirstOrDefault(c => !(c is ILocalizable l) || l.Language.Equals(l.MasterLanguage));
            return content is T typed ? typed : throw new ContentNotFoundException($"Content with id {contentLink} is not a {typeof(T).Name}");
        }

        public IContent Find(Guid contentGuid) => List().FirstOrDefault(c => c.ContentGuid == contentGuid);

        public bool IsPublished(IContent content) => !ContentReference.IsNullOrEmpty(content.ContentLink) && _content.ContainsKey(content.ContentLink.ID);

        /// <summary>
        /// Returns a new ContentType holding only the model type, whereas the CMS returns the
        /// registered content type with its id, name and other settings.
        /// </summary>
        public ContentType Load<T>() => new ContentType { ModelType = typeof(T) };

        /// <summary>
        /// A usage per stored content item and language with a property of the type, directly or
        /// inside a block.
        /// </summary>
        public IList<ContentUsage> ListContentOfContentType(ContentType contentType)
        {
            bool Uses(Type type, int depth) => depth < 5 && PropertyDataCollection.ModelProperties(type)
                .Any(p => contentType.ModelType.IsAssignableFrom(p.PropertyType) || (typeof(BlockData).IsAssignableFrom(p.PropertyType) && Uses(p.PropertyType, depth + 1)));

            return List().Where(c => Uses(c.GetType(), 0))
                .Select(c => new ContentUsage { ContentLink = c.ContentLink })
                .ToList();
        }
    }

    /// <summary>
    /// Soft links per owner and language.
    /// </summary>
    public class ContentSoftLinkRepository : IContentSoftLinkRepository
    {
        private readonly Dictionary<ContentReference, Dictionary<string, IList<SoftLink>>> _links = new Dictionary<ContentReference, Dictionary<string, IList<SoftLink>>>();

        public IList<SoftLink> Load(ContentReference contentLink) =>
            _links.TryGetValue(contentLink.ToReferenceWithoutVersion(), out var languages) ? languages.Values.SelectMany(l => l).ToList() : new List<SoftLink>();

        /// <summary>
        /// Replaces the owner's links in the language; with synchronizeOtherLanguages, in every language.
        /// </summary>
        public void Save(ContentReference contentLink, CultureInfo language, IList<SoftLink> softLinks, bool synchronizeOtherLanguages)
        {
            var owner = contentLink.ToReferenceWithoutVersion();
            if (synchronizeOtherLanguages || !_links.ContainsKey(owner))
            {
                _links[owner] = new Dictionary<string, IList<SoftLink>>();
            }

            _links[owner][language.Name] = softLinks.ToList();
        }
    }
}

namespace EPiServer.DataAbstraction
{
    public class ContentType
    {
        public Type ModelType { get; set; }
    }

    public interface IContentTypeRepository
    {
        ContentType Load<T>();
    }

    public class ContentUsage
    {
        public ContentReference ContentLink { get; set; }
    }

    public interface IContentModelUsage
    {
        IList<ContentUsage> ListContentOfContentType(ContentType contentType);
    }

    public enum ReferenceType
    {
        PageLinkInternal = 0,
        ExternalLink = 1
    }

    public class SoftLink : IEquatable<SoftLink>
    {
        public ContentReference OwnerContentLink { get; set; }
        public ContentReference ReferencedContentLink { get; set; }
        public ReferenceType SoftLinkType { get; set; }
        public CultureInfo OwnerLanguage { get; set; }

        public bool Equals(SoftLink other) => other != null && Equals(OwnerContentLink, other.OwnerContentLink)
            && Equals(ReferencedContentLink, other.ReferencedContentLink) && SoftLinkType == other.SoftLinkType && Equals(OwnerLanguage, other.OwnerLanguage);

        public override bool Equals(object obj) => Equals(obj as SoftLink);

        public override int GetHashCode() => (OwnerContentLink?.GetHashCode() ?? 0) ^ (ReferencedContentLink?.GetHashCode() ?? 0) * 31 ^ (int)SoftLinkType;
    }

    public interface IContentSoftLinkRepository
    {
        IList<SoftLink> Load(ContentReference contentLink);
        void Save(ContentReference contentLink, CultureInfo language, IList<SoftLink> softLinks, bool synchronizeOtherLanguages);
    }
}

namespace EPiServer.DataAbstraction.RuntimeModel
{
    /// <summary>
    /// Base of the classes that read and write a property type's values.
    /// </summary>
    public abstract class PropertyDataInterceptor<T> where T : PropertyData
    {
    }

    /// <summary>
    /// The getter and setter registered per property type, used by that type's Value.
    /// </summary>
    public class ContentDataInterceptorHandler
    {
        private readonly Dictionary<Type, Tuple<Func<object, object>, Action<object, object>>> _interceptors = new Dictionary<Type, Tuple<Func<object, object>, Action<object, object>>>();

        public Registration<T> For<T>() where T : PropertyData => new Registration<T>(this);

        internal Tuple<Func<object, object>, Action<object, object>> Find(Type propertyType) =>
            _interceptors.TryGetValue(propertyType, out var interceptor) ? interceptor : null;

        public class Registration<T> where T : PropertyData
        {
            private readonly ContentDataInterceptorHandler _handler;

            internal Registration(ContentDataInterceptorHandler handler)
            {
                _handler = handler;
            }

            public void Use<TValue>(Func<T, TValue> getter, Action<T, object> setter) =>
                _handler._interceptors[typeof(T)] = Tuple.Create<Func<object, object>, Action<object, object>>(p => getter((T)p), (p, v) => setter((T)p, v));
        }
    }
}

namespace EPiServer.Validation
{
    public interface IValidate<in T>
    {
        IEnumerable<ValidationError> Validate(T instance);
    }

    public enum ValidationErrorSeverity
    {
        Info = 0,
        Warning = 1,
        Error = 2
    }

    public class ValidationError
    {
        public string PropertyName { get; set; }
        public IEnumerable<string> RelatedProperties { get; set; }
        public string ErrorMessage { get; set; }
        public ValidationErrorSeverity Severity { get; set; }

        public override string ToString() => ErrorMessage;
    }
}
