/*
 * A concrete exception that carries an ErrorCode and a critical flag. The other constructors
 * convert a COMException (its HRESULT and message) or an RstDataExceptionBase (its error code)
 * into that shape. Any number that is not a defined ErrorCode value becomes Unexpected.
 */
using RstInterfaces.Exceptions;
using System;
using System.Runtime.InteropServices;
using RST.Types;

namespace RstModels.Exceptions
{
    public sealed class HsaException : HsaExceptionBase
    {
        public HsaException(ErrorCode errorCode = ErrorCode.General,
            string message = "",
            Exception innerException = null,
            bool isCritical = false) :
            base(message, innerException)
        {
            ErrorCode = errorCode;
            IsCritical = isCritical;
        }

        /// <summary>
        /// The wrapped exception supplies the message and becomes the inner exception. IsCritical
        /// stays false.
        /// </summary>
        public HsaException(ErrorCode errorCode, Exception exception) :
            this(errorCode, exception.Message, exception)
        {
            ErrorCode = errorCode;
        }

        public HsaException(COMException comException) :
            this(errorCode: CastToErrorCode(comException.HResult),
                message: ProcessComExceptionMessage(comException.Message),
                innerException: comException,
                isCritical: false)
        {
        }

        public HsaException(RstDataExceptionBase rstDataException) :
            this(CastToErrorCode(rstDataException.ErrorCode),
                rstDataException)
        { }

        public override ErrorCode ErrorCode { get; }

        public override bool IsCritical { get; set; }

        private static string ProcessComExceptionMessage(string message)
        {
            const string comExceptionErrorMessage = "The text associated with this error code could not be found.\r\n\r\n";
            var errorMessage = message;
            // When the message starts with the fixed "text could not be found" preamble, the
            // preamble is removed and only the rest is kept.
            if(message.StartsWith(comExceptionErrorMessage))
            {
                errorMessage = message.Remove(0, comExceptionErrorMessage.Length);
            }

            return errorMessage;
        }

        /// <summary>
        /// Enum.ToObject converts the raw number, and an undefined result becomes Unexpected. A
        /// non-integral argument makes ToObject throw, which also yields Unexpected.
        /// </summary>
        private static ErrorCode CastToErrorCode<T>(T number)
        {
            try
            {
                var errorCode = (ErrorCode) Enum.ToObject(typeof(ErrorCode), number);
                return Enum.IsDefined(errorCode) ? errorCode : ErrorCode.Unexpected;
            }
            catch
            {
                return ErrorCode.Unexpected;
            }
        }
    }
}
