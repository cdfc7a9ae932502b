/*
 * Keeps one shared, lock-guarded snapshot of storage models (disks, ports, volumes, arrays,
 * controllers and more) and rebuilds it whenever any storage event arrives or a caller asks for a
 * refresh. A rebuild creates a fresh data source, builds a new models set from it on the thread
 * pool, swaps it in under the data lock and disposes the old one, then raises DataRefreshed. Only
 * one rebuild task runs at a time. Requests that arrive while it runs set a flag that makes the
 * running task loop once more, and those callers await that same task. The volatile model
 * properties bypass the lock and read straight from the injected volatile set.
 */
using NLog;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Base;
using RstInterfaces.Exceptions;
using RST.Data.SessionData;
using RST.Event;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement
{
    public class ModelsCache : IModelsCache, IModelsSet, IRefreshAction, IRstAnyEventHandler, IVolatileModelsSet
    {
        public event EventHandler DataRefreshed;

        public IEnumerable<RstInterfaces.Components.IDiskModel> DiskModels
        {
            get
            {
                lock (_dataLockObj)
                {
                    // Only the read of the current set is guarded; callers enumerate the returned
                    // sequence after the lock is released, so a refresh can dispose that set while
                    // they are still reading it.
                    return _modelsSet.DiskModels;
                }
            }
        }
        public IEnumerable<RstInterfaces.Components.IPortModel> PortModels
        {
            get
            {
                lock (_dataLockObj)
                {
                    return _modelsSet.PortModels;
                }
            }
        }
        public IEnumerable<RstInterfaces.Components.IVolumeModel> VolumeModels
        {
            get
            {
                lock (_dataLockObj)
                {
                    return _modelsSet.VolumeModels;
                }
            }
        }
        public IEnumerable<RstInterfaces.Components.IArrayModel> ArrayModels
        {
            get
            {
                lock (_dataLockObj)
                {
                    return _modelsSet.ArrayModels;
                }
            }
        }
        public IEnumerable<RstInterfaces.Components.IControllerModel> ControllerModels
        {
            get
            {
                lock (_dataLockObj)
                {
                    return _modelsSet.ControllerModels;
                }
            }
        }
        public IEnumerable<RstInterfaces.Components.IOptaneDiskPairModel> OptaneDiskPairModels
        {
            get
            {
                lock (_dataLockObj)
                {
                    return _modelsSet.OptaneDiskPairModels;
                }
            }
        }
        public IEnumerable<RstInterfaces.Components.IOptaneStatus> OptaneStatusModels
        {
            get
            {
                lock (_dataLockObj)
                {
                    return _modelsSet.OptaneStatusModels;
                }
            }
        }
        public IEnumerable<RstInterfaces.Components.IOptaneControllerModel> OptaneControllerModels
        {
            get
            {
                lock (_dataLockObj)
                {
                    return _modelsSet.OptaneControllerModels;
                }
            }
        }
        public IEnumerable<RstInterfaces.Components.ISystemInfoModel> SystemInfoModels
        {
            get
            {
                lock (_dataLockObj)
                {
                    return _modelsSet.SystemInfoModels;
                }
            }
        }
        public IEnumerable<RstInterfaces.Components.IATAPIDeviceModel> ATAPIDeviceModels
        {
            get
            {
                lock (_dataLockObj)
                {
                    return _modelsSet.ATAPIDeviceModels;
                }
            }
        }
        public IEnumerable<RstInterfaces.Components.IVolatileOptaneMigrationModel> VolatileOptaneMigrationModels
        {
            get
            {
                // Unlike the properties above, the volatile models come from the injected set, are
                // not under _dataLockObj and are not replaced by a refresh.
                return _volatileModelsSet.VolatileOptaneMigrationModels;
            }
        }
        public IEnumerable<RstInterfaces.Components.IVolumeVolatileModel> VolumeVolatileModels
        {
            get
            {
                return _volatileModelsSet.VolumeVolatileModels;
            }
        }
        public IEnumerable<RstInterfaces.Components.IOptaneOptimizationInfoModel> VolatileOptaneOptimizationModels
        {
            get
            {
                return _volatileModelsSet.VolatileOptaneOptimizationModels;
            }
        }
        private bool IsRefreshNeeded
        {
            get
            {
                lock (_flagLockObj)
                {
                    return _isRefreshNeeded;
                }
            }
            set
            {
                lock (_flagLockObj)
                {
                    _isRefreshNeeded = value;
                }
            }
        }

        /// <summary>
        /// The first models set is built synchronously here, so a failure in either factory
        /// surfaces from the constructor unwrapped; _refreshTask stays null until the first
        /// refresh.
        /// </summary>
        public ModelsCache(Func<IRstData> dataFactory, Func<IRstData, IModelsSet> modelsSetFactory, IVolatileModelsSet volatileModelsSet, IExceptionRaiser<HsaExceptionBase> exceptionRaiser, IExceptionHandler exceptionHandler, ILogger logger)
        {
            _rstDataFactory = dataFactory;
            _modelsSetFactory = modelsSetFactory;
            _volatileModelsSet = volatileModelsSet;
            _logger = logger;
            _exceptionHandler = exceptionHandler;
            _exceptionRaiser = exceptionRaiser;
            _dataLockObj = new object();
            _flagLockObj = new object();
            _isRefreshNeeded = false;
            _modelsSet = CreateModelsSet();
        }

        /// <summary>
        /// Each event batch, whatever its contents, triggers a refresh; the bool result is
        /// discarded.
        /// </summary>
        public async void RstAnyEventHandler(object sender, IEnumerable<RstEvents> events)
        {
            await TryRefreshData();
        }

        /// <summary>
        /// Returns false after passing any HsaExceptionBase to the exception handler, and true once
        /// the refresh this call joined or started has finished.
        /// </summary>
        public async Task<bool> TryRefreshData()
        {
            try
            {
                await RefreshData();
            }
            catch (HsaExceptionBase ex)
            {
                await _exceptionHandler.Handle(ex);
                return false;
            }
            return true;
        }

        public void Dispose()
        {
            lock (_dataLockObj)
            {
                _modelsSet.Dispose();
            }
        }

        /// <summary>
        /// Awaits whichever task is current after the check, so a caller that only set the rerun
        /// flag still waits for the pass that includes its request.
        /// </summary>
        private async Task RefreshData()
        {
            if (CheckRefreshTaskRequired())
            {
                InvokeRefresh();
            }
            await _refreshTask;
        }

        /// <summary>
        /// Decides under _flagLockObj whether to start a new task. If no task exists or the last
        /// one has finished, it returns true. If a task is running, the first such request sets
        /// _isRefreshNeeded and later ones log "blocked", and both return false. Example: three
        /// events during one pass cause one extra pass, not three.
        /// </summary>
        private bool CheckRefreshTaskRequired()
        {
            lock (_flagLockObj)
            {
                if (_refreshTask == null || !IsTaskRunning())
                {
                    return true;
                }
                if ((_isRefreshNeeded) && IsTaskRunning())
                {
                    _logger.Info("ModelsCache: refresh has been  blocked");
                    return false;
                }
                if ((!_isRefreshNeeded) && IsTaskRunning())
                {
                    _isRefreshNeeded = true;
                    return false;
                }
                return false;
            }
        }

        private bool IsTaskRunning()
        {
            // These statuses count as in progress; an async method's task reports
            // WaitingForActivation until it completes. Created, RanToCompletion, Faulted and
            // Canceled count as finished.
            return (_refreshTask.Status == TaskStatus.Running || _refreshTask.Status == TaskStatus.WaitingForActivation ||
                   _refreshTask.Status == TaskStatus.WaitingToRun ||
                   _refreshTask.Status == TaskStatus.WaitingForChildrenToComplete);
        }

        private async Task Refresh()
        {
            do
            {
                // The flag is cleared before the build so that a request arriving during this pass
                // sets it again and forces another iteration.
                IsRefreshNeeded = false;
                // _refreshCount is static, so the number in the log line counts passes across all
                // instances.
                _refreshCount++;
                try
                {
                    // The set is built off the calling thread; only the swap below takes the data
                    // lock, so readers are blocked just for the dispose-and-assign.
                    IModelsSet newModelsSet = await Task.Run( () => CreateModelsSet());
                    lock (_dataLockObj)
                    {
                        _modelsSet.Dispose();
                        _modelsSet = newModelsSet;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in building or disposing is wrapped as ErrorCode.Undefined; the
                    // event is not raised and the loop ends for that task.
                    throw _exceptionRaiser.ThrowException(ErrorCode.Undefined, Messages.ModelsCacheCreatingError, ex);
                }
                // Raised outside the data lock after the swap, so handlers that read the
                // properties get the new set.
                OnDataRefresh();
                _logger.Info($"ModelsCache: {_refreshCount} refresh  processed");
            }
            while (IsRefreshNeeded);
        }

        private void InvokeRefresh()
        {
            // The body of Refresh runs synchronously up to its first await before this assignment
            // completes.
            _refreshTask = Refresh();
        }

        private IModelsSet CreateModelsSet()
        {
            // The data object is disposed as soon as the factory returns, so the models set is
            // built entirely within this scope.
            using (IRstData rstData = _rstDataFactory())
            {
                return _modelsSetFactory(rstData);
            }
        }

        private void OnDataRefresh()
        {
            // The event is raised with a null sender.
            DataRefreshed?.Invoke(null, new EventArgs());
        }

        /// <summary>
        /// Shared by every instance and incremented outside any lock.
        /// </summary>
        private static uint _refreshCount;
        private Func<IRstData> _rstDataFactory;
        private Func<IRstData,IModelsSet> _modelsSetFactory;
        private Task _refreshTask;
        private IModelsSet _modelsSet;
        private IVolatileModelsSet _volatileModelsSet;
        private IExceptionRaiser<HsaExceptionBase> _exceptionRaiser;
        private IExceptionHandler _exceptionHandler;
        private ILogger _logger;
        private bool _isRefreshNeeded;
        private object _dataLockObj;
        private object _flagLockObj;
    }
}
