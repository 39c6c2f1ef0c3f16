// Stands in for the maker's Zalsabex.BusinessCore library.
using System;

namespace Zalsabex.BusinessCore
{
    /// <summary>
    /// Marks the property of a business object that receives the application context.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class BusinessContextAttribute : Attribute
    {
    }
}
