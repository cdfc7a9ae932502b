/*
 * Pins and unpins files and folders by path through the pinning actions and keeps a cached list of
 * what is pinned. After each successful pin or unpin the whole list is reloaded from the actions,
 * not edited locally. Each public method clears the error and returns true on success. On an
 * HsaExceptionBase it passes the exception to the handler, stores the handler's message, sets
 * HasError and returns false.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Exceptions;
using RstInterfaces.Pinning;
using System.Collections.Generic;
using System.Linq;

namespace RstModels.Pinning
{
    public class PinningFilesAndFoldersModel : IPinningFilesAndFoldersModel
    {
        private IPinningActions _actions;
        private IExceptionHandler _exceptionHandler;
        private List<IPinnedItem> _pinnedItems;

        public PinningFilesAndFoldersModel(IPinningActions pinningActions, IExceptionHandler exceptionHandler)
        {
            _pinnedItems = new List<IPinnedItem>();
            _actions = pinningActions;
            _exceptionHandler = exceptionHandler;
        }

        public string ErrorMessage { get; private set; }
        public bool HasError { get; private set; }

        public bool TryPinItems(IEnumerable<IPinnedItem> items)
        {
            try
            {
                // Only each item's FilePath is sent. The reload sits inside the same try, so if
                // the pin succeeds but the reload throws, the method still returns false.
                _actions.PinFilesOrDirs(items.Select(i => i.FilePath));
                SetPinnedFilesAndFolders();
                ClearErrors();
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

        public bool TryUnpin(IEnumerable<IPinnedItem> items)
        {
            try
            {
                _actions.UnpinFilesOrDirs(items.Select(i => i.FilePath));
                SetPinnedFilesAndFolders();
                ClearErrors();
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

        public bool TryGetPinnedFilesAndFolders(out IEnumerable<IPinnedItem> pinnedItems)
        {
            try
            {
                SetPinnedFilesAndFolders();
                pinnedItems = _pinnedItems;
                ClearErrors();
                return true;
            }
            catch (HsaExceptionBase ex)
            {
                // On failure the caller gets the list from the last successful reload, which is
                // empty before any success.
                pinnedItems = _pinnedItems;
                _exceptionHandler.Handle(ex);
                ErrorMessage = _exceptionHandler.GetErrorMessage(ex.ErrorCode);
                HasError = true;

                return false;
            }
        }

        /// <summary>
        /// The cache is replaced only after the fetch and ToList finish, so a throw leaves the old
        /// list in place.
        /// </summary>
        private void SetPinnedFilesAndFolders()
        {
            _pinnedItems = _actions.GetPinnedFilesAndDirs().ToList();
        }

        private void ClearErrors()
        {
            HasError = false;
            ErrorMessage = string.Empty;
        }
    }
}
