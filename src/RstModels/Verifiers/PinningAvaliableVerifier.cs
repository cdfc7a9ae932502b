/*
 * Reports whether pinning is available by calling the pinning manager's status check and treating
 * a thrown HsaExceptionBase as unavailability. On that failure it records the exception's error
 * code and the message the exception handler maps to that code.
 */
using System.Collections.Generic;
using System.Linq;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Exceptions;
using RstInterfaces.Verifiers;
using RstUtils;

namespace RstModels.Verifiers
{
    public class PinningAvaliableVerifier : IVerifier
    {
        private bool _hasError;
        private string _errorMessage;

        private IPinningActions _pinningManager;
        private IExceptionHandler _exceptionHandler;

        public PinningAvaliableVerifier(IPinningActions pinningManager, IExceptionHandler exceptionHandler)
        {
            _exceptionHandler = exceptionHandler;
            _pinningManager = pinningManager;
        }

        public bool HasError
        {
            get { return _hasError; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public bool Validate(out IEnumerable<ErrorCode> errors)
        {
            errors = Enumerable.Empty<ErrorCode>();
            // State is reset on each call so that a message from an earlier failure is not kept.
            _hasError = false;
            _errorMessage = null;
            try
            {
                // Success is signalled by returning without an exception. Exceptions of other
                // types are not caught and propagate to the caller.
                _pinningManager.CheckPinningStatus();

                return true;
            }
            catch(HsaExceptionBase exception)
            {
                _hasError = true;

                _errorMessage = _exceptionHandler.GetErrorMessage(exception.ErrorCode);
                errors = exception.ErrorCode.ForSingle();

                return false;
            }
        }
    }
}
