/*
 * Creates HsaExceptionBase instances through three factory delegates supplied at construction, one
 * for each input shape: explicit fields, a COMException or an RstDataExceptionBase. Despite their
 * names, the ThrowException methods only return the created exception, so callers must throw it
 * themselves.
 */
using RstInterfaces.Exceptions;
using System;
using System.Runtime.InteropServices;
using RST.Types;

namespace RstModels.Exceptions
{
    public class ExceptionRaiser : IExceptionRaiser<HsaExceptionBase>
    {
        private Func<ErrorCode, string, Exception, bool, HsaExceptionBase> _exceptionFuncAllParams;
        private Func<COMException, HsaExceptionBase> _exceptionFuncForCom;
        private Func<RstDataExceptionBase, HsaExceptionBase> _exceptionFuncForRstDataExc;

        public ExceptionRaiser(Func<ErrorCode, string, Exception, bool, HsaExceptionBase> exceptionFuncAllParams,
            Func<COMException, HsaExceptionBase> exceptionFuncForCom,
            Func<RstDataExceptionBase, HsaExceptionBase> exceptionFuncForRstDataExc)
        {
            _exceptionFuncAllParams = exceptionFuncAllParams;
            _exceptionFuncForCom = exceptionFuncForCom;
            _exceptionFuncForRstDataExc = exceptionFuncForRstDataExc;
        }

        /// <summary>
        /// All four arguments, including any defaults, are passed unchanged to the delegate.
        /// </summary>
        public HsaExceptionBase ThrowException(ErrorCode errorCode = ErrorCode.General,
            string message = "",
            Exception innerException = null,
            bool isCritical = false)
        {
            return _exceptionFuncAllParams(errorCode, message, innerException, isCritical);
        }

        public HsaExceptionBase ThrowException(COMException comException)
        {
            return _exceptionFuncForCom(comException);
        }

        public HsaExceptionBase ThrowException(RstDataExceptionBase rstDataException)
        {
            return _exceptionFuncForRstDataExc(rstDataException);
        }
    }
}
