/*
 * Keeps a local list of pinned applications in step with the pinning actions and records how each
 * call turned out. Each Try method calls the action, updates the local list and clears the error
 * on success. On an HsaExceptionBase it passes the exception to the handler, stores the handler's
 * message, sets HasError and returns false. Other exception types are not caught and reach the
 * caller.
 */
using System.Collections.Generic;
using System.Linq;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Exceptions;
using RstInterfaces.Pinning;

namespace RstModels.Pinning
{
    public class PinningAppModel : IPinningAppModel
    {
        private List<IPinnedItem> _pinnedApps;
        private IPinningActions _pinningActions;
        private IExceptionHandler _exceptionHandler;

        public PinningAppModel(IPinningActions pinningActions, IExceptionHandler exceptionHandler)
        {
            _pinnedApps = new List<IPinnedItem>();
            _pinningActions = pinningActions;
            _exceptionHandler = exceptionHandler;
        }

        public bool HasError { get; private set; }
        public string ErrorMessage { get; private set; }


        public bool TryGetPinnedApplication(out IEnumerable<IPinnedItem> pinnedApps)
        {
            try
            {
                pinnedApps = _pinningActions.GetPinnedApplications();

                // A copy is kept so that a later failed fetch can still return the last known
                // list.
                _pinnedApps = pinnedApps.ToList();

                ClearError();
                return true;
            }
            catch (HsaExceptionBase ex)
            {
                _exceptionHandler.Handle(ex);
                ErrorMessage = _exceptionHandler.GetErrorMessage(ex.ErrorCode);
                // On failure the caller gets the last fetched list, changed by any successful pins
                // and unpins since then. It is empty before the first successful fetch.
                pinnedApps = _pinnedApps;
                HasError = true;

                return false;
            }
        }

        public bool TryPinApplication(IPinnedItem appInfo)
        {
            try
            {
                _pinningActions.PinApplication(appInfo);

                // The item is added only after the action returns without throwing, so a failed
                // pin leaves the local list unchanged.
                _pinnedApps.Add(appInfo);

                ClearError();
                return true;
            }

            catch (HsaExceptionBase ex)
            {
                _exceptionHandler.Handle(ex);
                ErrorMessage = _exceptionHandler.GetErrorMessage(ex.ErrorCode);
                HasError = true;

                return false;
            }
        }

        public bool TryUnpinApplication(IPinnedItem appInfo)
        {
            try
            {
                _pinningActions.UnpinApplication(appInfo);

                // List.Remove matches by equality and does nothing when the item is missing, so
                // unpinning something not in the cache still returns true.
                _pinnedApps.Remove(appInfo);

                ClearError();
                return true;
            }
            catch (HsaExceptionBase ex)
            {
                _exceptionHandler.Handle(ex);
                ErrorMessage = _exceptionHandler.GetErrorMessage(ex.ErrorCode);
                HasError = true;

                return false;
            }
        }

        private void ClearError()
        {
            ErrorMessage = string.Empty;
            HasError = false;
        }
    }
}
