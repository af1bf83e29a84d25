// Stand-in for the maker's utility library, written from its callers in src/.
using System;

namespace DallatroUtils.Extensions
{
    /// <summary>
    /// Marks a property that SQLiteQueryHelper leaves out of the statements and parameters it builds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SkipPropertyForQueryAttribute : Attribute
    {
    }
}
