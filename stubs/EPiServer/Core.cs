// Stand-in for the CMS's API: content, its references and its property collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using EPiServer.DataAbstraction.RuntimeModel;
using EPiServer.ServiceLocation;
using EPiServer.SpecializedProperties;
using Newtonsoft.Json.Linq;

namespace EPiServer.Core
{
    public class ContentReference : IEquatable<ContentReference>
    {
        public static readonly ContentReference EmptyReference = new ContentReference(0);

        public ContentReference(int id, int workId = 0)
        {
            ID = id;
            WorkID = workId;
        }

        public int ID { get; }

        public int WorkID { get; }

        public static bool IsNullOrEmpty(ContentReference reference) => reference == null || reference.ID == 0;

        /// <summary>
        /// Reads "id" or "id_version".
        /// </summary>
        public static ContentReference Parse(string value)
        {
            var parts = value.Split('_');
            return new ContentReference(int.Parse(parts[0], CultureInfo.InvariantCulture), parts.Length > 1 ? int.Parse(parts[1], CultureInfo.InvariantCulture) : 0);
        }

        public ContentReference ToReferenceWithoutVersion() => new ContentReference(ID);

        public bool Equals(ContentReference other) => other != null && other.ID == ID && other.WorkID == WorkID;

        public override bool Equals(object obj) => Equals(obj as ContentReference);

        public override int GetHashCode() => ID * 397 ^ WorkID;

        public override string ToString() => WorkID > 0 ? $"{ID}_{WorkID}" : ID.ToString(CultureInfo.InvariantCulture);
    }

    public class ContentNotFoundException : Exception
    {
        public ContentNotFoundException(string message) : base(message)
        {
        }
    }

    public interface IContentData
    {
        PropertyDataCollection Property { get; }
    }

    public interface IContent : IContentData
    {
        ContentReference ContentLink { get; set; }
        Guid ContentGuid { get; set; }
        string Name { get; set; }
    }

    public interface ILocalizable
    {
        CultureInfo Language { get; set; }
        CultureInfo MasterLanguage { get; set; }
    }

    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContentData;
        T Get<T>(ContentReference contentLink, CultureInfo language) where T : IContentData;
    }

    public interface IPublishedStateAssessor
    {
        bool IsPublished(IContent content);
    }

    public abstract class ContentData : IContentData
    {
        /// <summary>
        /// Empty for data made with new; the content store fills it for the content it hands out.
        /// </summary>
        public PropertyDataCollection Property { get; internal set; } = new PropertyDataCollection();

        public object this[string name] => GetType().GetProperty(name)?.GetValue(this);

        /// <summary>
        /// A copy whose nested blocks are copies too.
        /// </summary>
        public virtual object CreateWritableClone()
        {
            var clone = (ContentData)MemberwiseClone();
            foreach (var property in PropertyDataCollection.ModelProperties(GetType()).Where(p => typeof(BlockData).IsAssignableFrom(p.PropertyType)))
            {
                property.SetValue(clone, ((BlockData)property.GetValue(this))?.CreateWritableClone());
            }

            clone.Property = new PropertyDataCollection();
            if (Property.Any())
            {
                PropertyDataCollection.Fill(clone, Property.OwnerLink, this is IContent);
            }

            return clone;
        }
    }

    public abstract class BlockData : ContentData
    {
    }

    public class PageData : ContentData, IContent, ILocalizable
    {
        public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
        public Guid ContentGuid { get; set; }
        public string Name { get; set; }
        public CultureInfo Language { get; set; }
        public CultureInfo MasterLanguage { get; set; }
    }

    /// <summary>
    /// An image in the CMS's media: its file name as Name, its bytes and MIME type.
    /// </summary>
    public class ImageData : ContentData, IContent
    {
        public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
        public Guid ContentGuid { get; set; }
        public string Name { get; set; }
        public byte[] BinaryData { get; set; }
        public string MimeType { get; set; }
    }

    public class PropertyData
    {
        internal Func<object> Getter;
        internal Action<object> Setter;
        private object _value;

        /// <summary>
        /// A property made on its own, in no collection yet, holds its own value.
        /// </summary>
        public PropertyData()
        {
            Getter = () => _value;
            Setter = v => _value = v;
        }

        public string Name { get; internal set; }

        public PropertyDataCollection Parent { get; internal set; }

        public Type PropertyValueType { get; internal set; }

        public virtual object Value
        {
            get => Getter();
            set => Setter(value);
        }
    }

    /// <summary>
    /// The properties of one piece of content or block, in declaration order.
    /// </summary>
    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> _properties = new List<PropertyData>();

        public ContentReference OwnerLink { get; internal set; } = ContentReference.EmptyReference;

        public int Count => _properties.Count;

        public PropertyData this[int index] => _properties[index];

        public PropertyData this[string name] => _properties.FirstOrDefault(p => p.Name == name);

        public IEnumerator<PropertyData> GetEnumerator() => _properties.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// The public read-write properties that a content type declares (not those of the CMS's base classes).
        /// </summary>
        internal static IEnumerable<PropertyInfo> ModelProperties(Type type) => type.GetProperties()
            .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.DeclaringType.Assembly != typeof(ContentData).Assembly);

        /// <summary>
        /// Gives data and its nested blocks an entry per property, creating missing blocks. The
        /// properties of content read and write the content's own; a block-typed one is a
        /// PropertyBlock whose Block is the raw block; the other properties of a block hold their
        /// value in the entry, as the CMS stores them.
        /// </summary>
        internal static void Fill(ContentData data, ContentReference owner, bool isContent)
        {
            var collection = new PropertyDataCollection { OwnerLink = owner };
            foreach (var property in ModelProperties(data.GetType()))
            {
                PropertyData entry;
                if (typeof(BlockData).IsAssignableFrom(property.PropertyType))
                {
                    var block = (BlockData)property.GetValue(data) ?? (BlockData)Activator.CreateInstance(property.PropertyType);
                    property.SetValue(data, block);
                    Fill(block, owner, false);
                    entry = (PropertyData)Activator.CreateInstance(typeof(PropertyBlock<>).MakeGenericType(property.PropertyType));
                    entry.Getter = () => property.GetValue(data);
                    entry.Setter = v => property.SetValue(data, v);
                }
                else if (isContent)
                {
                    entry = new PropertyData { Getter = () => property.GetValue(data), Setter = v => property.SetValue(data, v) };
                }
                else
                {
                    var stored = property.GetValue(data);
                    entry = new PropertyData { Getter = () => stored, Setter = v => stored = v };
                }

                entry.Name = property.Name;
                entry.Parent = collection;
                entry.PropertyValueType = property.PropertyType;
                collection._properties.Add(entry);
            }

            data.Property = collection;
        }
    }

    /// <summary>
    /// A property holding a list of items, stored as a JSON array with one item per element.
    /// </summary>
    public abstract class PropertyList<T> : PropertyData
    {
        public IList<T> List { get; set; } = new List<T>();

        public override object Value
        {
            get => List;
            set => List = value is string json ? JArray.Parse(json).Select(i => ParseItem(i.ToString(Newtonsoft.Json.Formatting.None))).ToList() : (IList<T>)value;
        }

        protected abstract T ParseItem(string value);
    }

    public class ContentEventArgs : EventArgs
    {
        public ContentEventArgs(IContent content)
        {
            Content = content;
        }

        public IContent Content { get; }

        public ContentReference ContentLink => Content.ContentLink;
    }

    public static class ContentDataExtensions
    {
        public static TProperty GetPropertyValue<T, TProperty>(this T content, Expression<Func<T, TProperty>> property) where T : ContentData =>
            (TProperty)content.Property[((MemberExpression)property.Body).Member.Name]?.Value;

        public static void SetPropertyValue<T, TProperty>(this T content, Expression<Func<T, TProperty>> property, TProperty value) where T : ContentData =>
            content.Property[((MemberExpression)property.Body).Member.Name].Value = value;
    }
}

namespace EPiServer.SpecializedProperties
{
    /// <summary>
    /// A block-typed property. Value goes through the getter and setter registered for this
    /// property type with ContentDataInterceptorHandler, where there are any.
    /// </summary>
    public class PropertyBlock<T> : Core.PropertyData where T : Core.BlockData
    {
        public T Block
        {
            get => (T)Getter();
            set => Setter(value);
        }

        public override object Value
        {
            get => Interceptor?.Item1(this) ?? Block;
            set
            {
                if (Interceptor != null)
                {
                    Interceptor.Item2(this, value);
                }
                else
                {
                    Block = (T)value;
                }
            }
        }

        private Tuple<Func<object, object>, Action<object, object>> Interceptor =>
            ServiceLocator.Current != null && ServiceLocator.Current.TryGetExistingInstance<ContentDataInterceptorHandler>(out var handler) ? handler.Find(GetType()) : null;
    }
}
