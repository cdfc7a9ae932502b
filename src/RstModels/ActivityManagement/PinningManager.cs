/*
 * Forwards pin, unpin and list requests for applications and for files or folders to the pinning
 * service. Each call is wrapped in Request, so a COMException is turned into the exception
 * raiser's exception. Service items that are listed become PinnedItem models that share the
 * resource fetcher. CheckPinningStatus is a separate guard that callers run themselves; the other
 * methods don't call it.
 */
using Intel.Optane.Pinning;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Exceptions;
using RstInterfaces.Pinning;
using RstInterfaces.Utils;
using RstModels.Pinning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace RstModels.ActivityManagement
{
    /// <summary>
    /// Pins files, folders and applications through the Optane pinning service.
    /// </summary>
    public class PinningManager : IPinningActions
    {
        private IPinningServiceApi _pinningService;
        private IExceptionRaiser<HsaExceptionBase> _exceptionRaiser;
        private IResourceFetcher _resourceFetcher;

        public PinningManager(IPinningServiceApi pinningService, IExceptionRaiser<HsaExceptionBase> exceptionRaiser,
            IResourceFetcher resourceFetcher)
        {
            _pinningService = pinningService;
            _exceptionRaiser = exceptionRaiser;
            _resourceFetcher = resourceFetcher;
        }

        /// <inheritdoc/>
        public void CheckPinningStatus()
        {
            if (!_pinningService.IsPinningAvailable)
            {
                // When the service reports pinning unavailable, this raises InvalidOperation
                // through the raiser and throws the exception the raiser returns.
                throw _exceptionRaiser.ThrowException(ErrorCode.InvalidOperation, "Pinning is not available.");
            }
        }

        /// <inheritdoc/>
        public IEnumerable<IPinnedItem> GetPinnedApplications()
        {
            // ToList runs the projection inside Request, so a COMException raised while
            // enumerating service results is still converted; a lazy query would be enumerated
            // outside the try.
            return Request(() => _pinningService.GetPinnedApplications()
                .Select(x => (IPinnedItem)new PinnedItem(x, _resourceFetcher)).ToList());
        }

        /// <inheritdoc/>
        public void PinApplication(IPinnedItem application)
        {
            Request(() => _pinningService.PinApplication(new PinApplication(application.Name, application.FilePath)));
        }

        /// <inheritdoc/>
        public void UnpinApplication(IPinnedItem application)
        {
            Request(() => _pinningService.UnpinApplication(new PinApplication(application.Name, application.FilePath)));
        }

        /// <inheritdoc/>
        public IEnumerable<IPinnedItem> GetPinnedFilesAndDirs()
        {
            return Request(() => _pinningService.GetPinnedFiles()
                .Select(x => (IPinnedItem)new PinnedItem(x, _resourceFetcher)).ToList());
        }

        /// <inheritdoc/>
        public void PinFilesOrDirs(IEnumerable<string> paths)
        {
            Request(() => _pinningService.PinFiles(paths));
        }

        /// <inheritdoc/>
        public void UnpinFilesOrDirs(IEnumerable<string> paths)
        {
            Request(() => _pinningService.UnpinFiles(paths));
        }

        /// <summary>
        /// Runs the request and turns only a COMException into the raiser's exception; any other
        /// exception passes through unchanged.
        /// </summary>
        private T Request<T>(Func<T> request)
        {
            try
            {
                return request();
            }
            catch (COMException e)
            {
                throw _exceptionRaiser.ThrowException(e);
            }
        }

        private void Request(Action request)
        {
            // Wraps the action as a function that returns a dummy true, so both overloads share
            // one catch path.
            Request(() =>
            {
                request();
                return true;
            });
        }
    }
}
