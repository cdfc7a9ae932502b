/*
 * Wraps one code in a one-element array, so a single ErrorCode can be passed where an
 * IEnumerable<ErrorCode> is expected.
 */
using System.Collections.Generic;

namespace RstInterfaces.Exceptions
{
    public static class ErrorCodeExtensions
    {
        public static IEnumerable<ErrorCode> ForSingle(this ErrorCode errorCode)
        {
            return new[] { errorCode };
        }
    }
}
