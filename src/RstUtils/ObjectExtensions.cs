/*
 * Null checks written as extension methods on object.
 */
using System;

namespace RstUtils
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Value types are boxed into a non-null object, so they never throw here or count as null.
        /// </summary>
        public static void ThrowOnNull(this object item, string name)
        {
            if (item == null)
            {
                throw new ArgumentNullException(name);
            }
        }

        public static bool IsNull(this object item)
        {
            return item == null;
        }

        public static bool IsNotNull(this object item)
        {
            return item != null;
        }
    }
}
