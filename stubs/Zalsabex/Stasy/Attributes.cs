// Stands in for the maker's Zalsabex.Stasy library.
using System;

namespace Zalsabex.Stasy
{
    /// <summary>
    /// Marks a field that is stored.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class IncludeInSerializationAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks the property that identifies an entity.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks the property that holds the key of the entity's master or linked entity of type <see cref="Master"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type master)
        {
            Master = master;
        }

        public Type Master { get; }
    }
}
