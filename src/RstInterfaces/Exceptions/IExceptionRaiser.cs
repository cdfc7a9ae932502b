using System;
using System.Runtime.InteropServices;
using RST.Types;

namespace RstInterfaces.Exceptions
{
    /// <summary>
    /// Makes the app's exceptions, from an error code or from an exception of a service.
    /// </summary>
    public interface IExceptionRaiser<T> where T : Exception
    {
        T ThrowException(ErrorCode errorCode = ErrorCode.General, string message = "", Exception innerException = null, bool isCritical = false);

        T ThrowException(COMException comException);

        T ThrowException(RstDataExceptionBase rstDataException);
    }
}
