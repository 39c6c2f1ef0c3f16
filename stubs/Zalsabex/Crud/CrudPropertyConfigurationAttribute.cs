// Stands in for the maker's Zalsabex.Crud library.
using System;

namespace Zalsabex.Crud
{
    /// <summary>
    /// Marks a property that the CRUD display shows, in its grid and in its form.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CrudPropertyConfigurationAttribute : Attribute
    {
        public CrudPropertyConfigurationAttribute()
        {
        }

        public CrudPropertyConfigurationAttribute(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }

        public bool IsEnabledInEdit { get; set; } = true;

        public bool IsEnabledInNew { get; set; } = true;

        public bool DisplayInGrid { get; set; } = true;

        public bool DisplayInModification { get; set; } = true;
    }
}
