using System;

namespace RstUtils
{
    /// <summary>
    /// Marks a model property that AutoMap fills from the data property of the same name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class MapAttribute : Attribute
    {
    }
}
