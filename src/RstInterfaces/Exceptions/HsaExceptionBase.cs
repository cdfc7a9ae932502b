using System;

namespace RstInterfaces.Exceptions
{
    /// <summary>
    /// An error of the app, with its code.
    /// </summary>
    public abstract class HsaExceptionBase : Exception
    {
        protected HsaExceptionBase(string message, Exception innerException) : base(message, innerException)
        {
        }

        public abstract ErrorCode ErrorCode { get; }

        public abstract bool IsCritical { get; set; }
    }
}
