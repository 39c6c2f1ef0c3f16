// Stands in for the maker's Zalsabex.Stasy library.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Zalsabex.Stasy.SyncProvider
{
    /// <summary>
    /// Keeps entities in XML files, one file a type (&lt;directory&gt;/&lt;TypeName&gt;.xml) and one element an entity.
    /// </summary>
    public class ListSyncProvider
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        readonly string _directory;
        readonly List<object> _loaded = new List<object>();

        public ListSyncProvider(string directory)
        {
            _directory = directory;
        }

        #region Load

        /// <summary>
        /// Reads the roots of type <typeparamref name="T"/> and, type by type, the entities held in their composite collections.
        /// </summary>
        public CompositeCollection<T> Load<T>()
        {
            var roots = new CompositeCollection<T>();
            var entities = Read(typeof(T));
            entities.ForEach(((ICompositeCollection)roots).AddLoaded);
            LoadDetails(typeof(T), entities);
            return roots;
        }

        void LoadDetails(Type type, List<object> masters)
        {
            foreach (var (collection, detailType, key, masterRef) in Compositions(type))
            {
                var details = new List<object>();
                foreach (var detail in Read(detailType))
                {
                    var master = masters.FirstOrDefault(it => Equals(PrimaryKey(it), key.GetValue(detail)));
                    if (master == null)
                        continue;
                    Reference(masterRef, detail).Value = master;
                    ((ICompositeCollection)collection.GetValue(master)).AddLoaded(detail);
                    details.Add(detail);
                }
                LoadDetails(detailType, details);
            }
        }

        List<object> Read(Type type)
        {
            var file = FileName(type);
            var entities = new List<object>();
            if (!File.Exists(file))
                return entities;

            foreach (var element in XDocument.Load(file).Root.Elements())
            {
                var entity = Activator.CreateInstance(type);
                foreach (var field in Fields(type))
                {
                    var value = element.Element(field.Name);
                    if (value != null)
                        field.SetValue(entity, TypeDescriptor.GetConverter(field.FieldType).ConvertFromInvariantString(value.Value));
                }
                foreach (var (key, link) in Links(type).Where(it => it.link.FieldType.GetGenericTypeDefinition() == typeof(AggregateLink<>)))
                    Reference(link, entity).Value = _loaded.FirstOrDefault(it => Equals(PrimaryKey(it), key.GetValue(entity)));
                entities.Add(entity);
            }
            _loaded.AddRange(entities);
            return entities;
        }

        #endregion
        #region Save

        /// <summary>
        /// Writes the roots and, recursively, everything in their composite collections.
        /// </summary>
        public void Save<T>(IEnumerable<T> roots) => Write(typeof(T), roots.Cast<object>().ToList());

        void Write(Type type, List<object> entities)
        {
            foreach (var entity in entities)
            {
                foreach (var (key, link) in Links(type))
                {
                    var linked = Reference(link, entity).Value;
                    key.SetValue(entity, linked == null ? Guid.Empty : PrimaryKey(linked));
                }
            }

            Directory.CreateDirectory(_directory);
            new XDocument(new XElement("List", entities.Select(entity =>
                new XElement(type.Name, Fields(type).Select(field => new XElement(field.Name, field.GetValue(entity)))))))
                .Save(FileName(type));

            foreach (var (collection, detailType, key, masterRef) in Compositions(type))
            {
                var details = new List<object>();
                foreach (var master in entities)
                {
                    foreach (var detail in (IEnumerable)collection.GetValue(master))
                    {
                        Reference(masterRef, detail).Value = master;
                        details.Add(detail);
                    }
                }
                Write(detailType, details);
            }
        }

        #endregion
        #region Mapping

        string FileName(Type type) => Path.Combine(_directory, type.Name + ".xml");

        static IEnumerable<FieldInfo> Fields(Type type) => type.GetFields(Members).Where(it => it.IsDefined(typeof(IncludeInSerializationAttribute)));

        static object PrimaryKey(object entity) => entity.GetType().GetProperties(Members).First(it => it.IsDefined(typeof(PrimaryKeyAttribute))).GetValue(entity);

        static IEntityReference Reference(FieldInfo link, object entity) => (IEntityReference)link.GetValue(entity);

        /// <summary>
        /// Each [ForeignKey(typeof(X))] property with the field of type MasterRef&lt;X&gt; or AggregateLink&lt;X&gt; it belongs to.
        /// </summary>
        static IEnumerable<(PropertyInfo key, FieldInfo link)> Links(Type type) =>
            from key in type.GetProperties(Members)
            let master = key.GetCustomAttribute<ForeignKeyAttribute>()?.Master
            where master != null
            from link in type.GetFields(Members)
            where link.FieldType == typeof(MasterRef<>).MakeGenericType(master) || link.FieldType == typeof(AggregateLink<>).MakeGenericType(master)
            select (key, link);

        /// <summary>
        /// Each composite collection of the type with the type it holds and that type's key and MasterRef back to it.
        /// </summary>
        static IEnumerable<(PropertyInfo collection, Type detailType, PropertyInfo key, FieldInfo masterRef)> Compositions(Type type) =>
            from collection in type.GetProperties(Members)
            where collection.PropertyType.IsGenericType && collection.PropertyType.GetGenericTypeDefinition() == typeof(CompositeCollection<>)
            let detailType = collection.PropertyType.GetGenericArguments()[0]
            from link in Links(detailType)
            where link.link.FieldType == typeof(MasterRef<>).MakeGenericType(type)
            select (collection, detailType, link.key, link.link);

        #endregion
    }
}
