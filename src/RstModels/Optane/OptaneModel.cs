/*
 * Tracks the state of one Optane controller and drives enabling, disabling, the switch to NVMe and
 * reboot. On construction and on every DataRefreshed event it reloads the first controller, that
 * controller's disks and the system info, recomputes Status and raises DisksChanged. Each Status
 * or Progress assignment raises StatusChanged. A polling source reports progress, and it is
 * started when a boot volume migration event arrives or when an enable or disable is under way.
 * Enabling needs PrepareEnabling to store both disk ids first. SwitchToNvme acts only after
 * DisableOptane has been asked to switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Base;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Optane.Models;
using RstModels.Components;
using RstUtils;
using NLog;
using RST.Event;
using RST.Types;

namespace RstModels.Optane
{
    public class OptaneModel : IOptaneModel, IProgressEventHandler, IDisposable
    {
        /// <summary>
        /// Static, so it is shared by all instances, and each constructor overwrites it with its
        /// own logger.
        /// </summary>
        private static ILogger _logger;
        /// <summary>
        /// Set only by PrepareEnabling. EnableOptane fails while either id is still null, and the
        /// hybrid checks return false when no matching disk is found.
        /// </summary>
        private uint? _fastDiskId;
        private uint? _dataDriveId;
        private OptaneStatusEnum _status;
        private uint _progress;

        private readonly IOptaneActions _optaneActions;
        private readonly IDiskActions _diskActions;
        private readonly Func<IEnumerable<IOptaneControllerModel>> _optaneControllerModelsFunc;
        /// <summary>
        /// Set by GetData to the disks of the current controller, or to an empty sequence when
        /// there is no controller.
        /// </summary>
        private IEnumerable<IDiskModel> _diskModels;
        private Func<IEnumerable<IDiskModel>> _diskModelsFunc;
        private Func<IEnumerable<ISystemInfoModel>> _systemInfoModelsFunc;
        private readonly IRefreshAction _refreshAction;
        private readonly IExceptionRaiser<HsaExceptionBase> _exceptionRaiser;
        private readonly IPolling _optanePolling;
        private readonly IRstAnyEventProvider _rstAnyEventProvider;
        /// <summary>
        /// Set by DisableOptane and cleared by SwitchToNvme, so the NVMe switch runs at most once
        /// for each disable request.
        /// </summary>
        private bool _switchToNvmeBeforeRestart;
        private List<IDiskModel> _disksToSwitchToNvme;

        public OptaneModel(Func<IEnumerable<IOptaneControllerModel>> optaneControllerModelsFunc,
                                    Func<IEnumerable<IDiskModel>> diskModelsFunc,
                                    IOptaneActions optaneActions,
                                    IDiskActions diskActions,
                                    ILogger logger,
                                    Func<IEnumerable<ISystemInfoModel>> systemInfoModelsFunc,
                                    IRefreshAction refreshAction,
                                    IExceptionRaiser<HsaExceptionBase> exceptionRaiser,
                                    IRstAnyEventProvider rstAnyEventProvider,
                                    IPolling optanePolling)
        {
            // The fields are stored without null checks.
            _optaneControllerModelsFunc = optaneControllerModelsFunc;
            _diskModelsFunc = diskModelsFunc;
            _exceptionRaiser = exceptionRaiser;
            _optaneActions = optaneActions;
            _diskActions = diskActions;
            _logger = logger;
            _systemInfoModelsFunc = systemInfoModelsFunc;
            _refreshAction = refreshAction;
            // GetData runs again whenever the refresh action raises DataRefreshed. Dispose removes
            // this subscription.
            _refreshAction.DataRefreshed += GetData;
            // Status is set before the first GetData, so UpdateStatus passes NotInitialized to
            // GetOptaneStatusEnum as the prior status on the first pass.
            Status = OptaneStatusEnum.NotInitialized;
            // The polling field must be assigned before GetData runs, because UpdateStatus reads
            // _optanePolling.IsRunning and may start it.
            _optanePolling = optanePolling;
            GetData(this, EventArgs.Empty);

            _optanePolling.ProgressEvent += ProgressEventHandler;

            _rstAnyEventProvider = rstAnyEventProvider;
            _rstAnyEventProvider.RstAnyEvent += RstAnyEventHandler;

            _switchToNvmeBeforeRestart = false;
            _disksToSwitchToNvme = new List<IDiskModel>();
        }

        /// <summary>
        /// Starts polling when any event in the batch reports a boot volume migration in progress
        /// or completed, unless polling is already running.
        /// </summary>
        public async void RstAnyEventHandler(object sender, IEnumerable<RstEvents> events)
        {
            if (events.Any(x => x == RstEvents.NODEV_EVENT_BOOT_VOLUME_MIGR_COMPLETED || 
                                x == RstEvents.NODEV_EVENT_BOOT_VOLUME_MIGR_IN_PROGRESS) && !_optanePolling.IsRunning)
            {
                _optanePolling.Start();
            }
        }

        public event EventHandler<IOptaneStatusChangedEventArgs> StatusChanged;
        public event EventHandler DisksChanged;
        public IOptaneControllerModel OptaneControllerModel { get; private set; }
        public IOptaneStatus OptaneStatus => OptaneControllerModel?.OptaneStatus;
        public IDiskModel FastDisk => OptaneControllerModel?.FastDisk;
        public IDiskModel SlowDisk => OptaneControllerModel?.SlowDisk;

        public OptaneStatusEnum Status
        {
            get { return _status; }
            set
            {
                var oldValue = _status;
                _status = value;
                // Raised on every assignment, even when the value does not change. The event
                // carries the new and old status and the current progress.
                StatusChanged?.Invoke(this, new OptaneStatusChangedEventArgs(_status, oldValue, _progress, _exceptionRaiser));
            }
        }

        public uint Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                // Progress changes go through the same event, with the old and new status both
                // equal to the current one.
                StatusChanged?.Invoke(this, new OptaneStatusChangedEventArgs(_status, _status, _progress, _exceptionRaiser));
            }
        }

        /// <summary>
        /// Unlike OptaneStatus, this does not guard against a missing controller.
        /// </summary>
        public bool IsOptaneEnabled => OptaneControllerModel.OptaneStatus.IsOptaneEnabled;

        public IEnumerable<IOptaneDiskPairModel> OptaneDiskPairsModel => OptaneControllerModel.DiskPairsModel;

        public bool ShowDataLossProtectionWarning
        {
            get 
            { 
                // The warning shows only when safe device removal is supported, Optane is enabled,
                // and the fast and slow disks are the NvmePart2 and NvmePart3 parts of one hybrid
                // device.
                if (OptaneControllerModel.IsSafeDeviceRemovalSupported &&
                    OptaneStatus.IsOptaneEnabled &&
                    FastDisk?.HybridNvmeDiskType == HybridNvmeDiskType.NvmePart2 &&
                    SlowDisk?.HybridNvmeDiskType == HybridNvmeDiskType.NvmePart3)
                {
                    // It then shows when at least one of the two parts is explicitly reported as
                    // not in RAID.
                    if (FastDisk.HDRaidSubClassCodeInRaid == false || SlowDisk.HDRaidSubClassCodeInRaid == false)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public ISystemInfoModel SystemInfoModel { get; private set; }

        public bool IsHybrid
        {
            get
            {
                // SingleOrDefault throws if two disks share the id, and gives null when none
                // matches.
                var fastPart = _diskModels.SingleOrDefault(d => d.Id == _fastDiskId);
                var dataPart = _diskModels.SingleOrDefault(d => d.Id == _dataDriveId);

                if (fastPart.IsNull() || dataPart.IsNull())
                {
                    return false;
                }


                // Both parts must be found, with the fast id on NvmePart2 and the data id on
                // NvmePart3.
                return fastPart.HybridNvmeDiskType == HybridNvmeDiskType.NvmePart2 &&
                       dataPart.HybridNvmeDiskType == HybridNvmeDiskType.NvmePart3;
            }
        }

        public bool AreBothHybridPartsInRaid
        {
            get
            {
                var fastPart = _diskModels.SingleOrDefault(d => d.Id == _fastDiskId);
                var dataPart = _diskModels.SingleOrDefault(d => d.Id == _dataDriveId);

                if (fastPart.IsNull() || dataPart.IsNull())
                {
                    return false;
                }

                // Both parts must report true. A false or missing value on either part gives
                // false.
                if (fastPart.HDRaidSubClassCodeInRaid == true)
                {
                    return dataPart.HDRaidSubClassCodeInRaid == true;
                }
                return false;
            }
        }

        public bool CanTurnSafeDeviceRemovalOn
        {
            get
            {
                var fastPart = _diskModels.SingleOrDefault(d => d.Id == _fastDiskId);
                var dataPart = _diskModels.SingleOrDefault(d => d.Id == _dataDriveId);

                if (fastPart.IsNull() || dataPart.IsNull())
                {
                    return false;
                }

                var fastPartOperationSupported = false;
                var dataPartOperationSupported = false;

                // A part qualifies if it is in RAID, or if it is out of RAID but its switch
                // counter is above zero. For example, a fast part in RAID with a data part out of
                // RAID and a counter of 0 gives false.
                if (fastPart.HDRaidSubClassCodeInRaid == true)
                {          
                    fastPartOperationSupported = true;
                }
                else if (fastPart.HDRaidSubClassCodeInRaid == false && fastPart.HDRaidSubClassCodeSwitchCounter > 0)
                {
                    fastPartOperationSupported = true;
                }

                if (dataPart.HDRaidSubClassCodeInRaid == true)
                {
                    dataPartOperationSupported = true;
                }
                else if (dataPart.HDRaidSubClassCodeInRaid == false && dataPart.HDRaidSubClassCodeSwitchCounter > 0)
                {
                    dataPartOperationSupported = true;
                }

                return fastPartOperationSupported && dataPartOperationSupported;
            }
        }

        /// <summary>
        /// Must run before EnableOptane. It only stores the ids, and they are checked later.
        /// </summary>
        public void PrepareEnabling(uint fastDiskId, uint dataDriveId)
        {
            _fastDiskId = fastDiskId;
            _dataDriveId = dataDriveId;
            _logger.Info("Enabling prepared");
        }

        public async Task EnableOptane()
        {
            _logger.Info("Enabling started");
            try
            {
                // All throws in this try, including the id and status checks, reach the catch
                // below and are reported under OptanePreparationFailedCode with the original
                // exception.
                if (!_fastDiskId.HasValue)
                {
                    throw _exceptionRaiser.ThrowException(ErrorCode.OptaneFastDiskIdNullCode, "FastDisk Id is Null");
                }

                if (!_dataDriveId.HasValue)
                {
                    throw _exceptionRaiser.ThrowException(ErrorCode.OptaneDataDriveIdNullCode, "DataDrive Id is Null");
                }

                // Enabling starts only from ReadyForEnabled or EnablingFinished. Status moves to
                // ReadyForEnabling before the action runs.
                if (Status.Equals(OptaneStatusEnum.ReadyForEnabled) || Status.Equals(OptaneStatusEnum.EnablingFinished))
                {
                    Status = OptaneStatusEnum.ReadyForEnabling;
                    // FirstOrDefault may give null for either disk if the stored id is not among
                    // the current controller's disks.
                    var dataDisk = _diskModels.FirstOrDefault(d => d.Id == _dataDriveId);
                    var fastDisk = _diskModels.FirstOrDefault(d => d.Id == _fastDiskId);

                    // A false result returns Status to ReadyForEnabled so the user can try again.
                    if (!await _optaneActions.EnableOptaneAction.InvokeAsyc((dataDisk, fastDisk)))
                    {
                        Status = OptaneStatusEnum.ReadyForEnabled;
                    }
                }
                else
                {
                    throw _exceptionRaiser.ThrowException(ErrorCode.OptaneIncorrectStatusForEnabling, $"Incorrect Optane status {Status}");
                }
            }
            catch (Exception ex)
            {
                throw _exceptionRaiser.ThrowException(ErrorCode.OptanePreparationFailedCode, "Error enabling optane", ex);
            }
            _logger.Info("Enabling finished");
        }

        public void DisableOptane(bool switchToNvme = false)
        {
            // The two disks are recorded before any check, so SwitchToNvme later works on the pair
            // that was current when disabling was requested.
            _switchToNvmeBeforeRestart = switchToNvme;
            _disksToSwitchToNvme.Clear();
            _disksToSwitchToNvme.Add(SlowDisk);
            _disksToSwitchToNvme.Add(FastDisk);
            _logger.Info("Disabling started");
            try
            {
                if (OptaneStatus != null && OptaneStatus.IsOptaneEnabled)
                {
                    // Progress is reset to 0, which raises StatusChanged, and the disable action
                    // is started without waiting for it. ProgressEventHandler tracks it from
                    // there.
                    Progress = 0;
                    _optaneActions.DisableOptaneAction.InvokeAsync();
                }
                else if (!Status.Equals(OptaneStatusEnum.NotEnabled))
                {
                    throw _exceptionRaiser.ThrowException(ErrorCode.OptaneIncorrectStatusForEnabling, $"Incorrect Optane status {Status}");
                }
            }
            catch (Exception ex)
            {
                throw _exceptionRaiser.ThrowException(ErrorCode.OptanePreparationDisablingFailedCode, "Error disabling optane", ex);
            }
            _logger.Info("Disabling finished");
        }

        public async Task<IList<(IDiskModel, bool?)>> SwitchToNvme()
        {
            var results = new List<(IDiskModel, bool?)>();
            // Returns an empty list unless the last DisableOptane asked for the switch.
            if (_switchToNvmeBeforeRestart)
            {
                foreach (var disk in _disksToSwitchToNvme)
                {
                    bool? result = null;
                    // Each recorded disk is looked up again among all disks, not only this
                    // controller's disks, to read its current RAID state.
                    var freshDisk = _diskModelsFunc().FirstOrDefault(d => d.Id == disk.Id);
                    // Safe device removal runs only for disks that are currently in RAID. For the
                    // others the result stays null.
                    if (freshDisk.HDRaidSubClassCodeInRaid == true)
                    {
                        result = await _diskActions.SafeDeviceRemoval.InvokeAsyc(disk);
                    }
                    // The disk is read again after the action, so the returned model shows its
                    // state after removal.
                    freshDisk = _diskModelsFunc().FirstOrDefault(d => d.Id == disk.Id);
                    results.Add((freshDisk, result));
                }
                // The flag is cleared after the loop, so a second call returns an empty list.
                _switchToNvmeBeforeRestart = false;
            }
            return results;
        }

        public void Reboot()
        {
            // The reboot action is started without waiting for it.
            _optaneActions.RebootAction.InvokeAsync();
        }

        private void GetData(object sender, EventArgs args)
        {
            // Only the first controller is used. Without one, the disk list is empty and
            // UpdateStatus sets NotSupported.
            OptaneControllerModel = _optaneControllerModelsFunc().FirstOrDefault();

            if (OptaneControllerModel == null)
            {
                _diskModels = Enumerable.Empty<IDiskModel>();
            }
            else
            {
                // The Where is deferred. The disk function is called once here, and the controller
                // filter runs again each time _diskModels is enumerated.
                _diskModels = _diskModelsFunc().Where(d => d.ControllerId == OptaneControllerModel.ControllerId);
            }
            SystemInfoModel = _systemInfoModelsFunc().FirstOrDefault();
            // Status is recomputed before DisksChanged is raised, so handlers see the updated
            // status.
            UpdateStatus();
            OnDisksChanged();
        }

        public async void ProgressEventHandler(object sender, uint progress)
        {
            // Every progress report updates Progress and raises StatusChanged.
            Progress = progress;
            // Only a report of exactly 100 while disabling has started moves Status to
            // DisablingFinished and requests a data refresh.
            if (progress == 100)
            {
                if (Status.Equals(OptaneStatusEnum.DisablingStarted))
                {
                    Status = OptaneStatusEnum.DisablingFinished;
                    await _refreshAction.TryRefreshData();
                }
            }
        }

        private void UpdateStatus()
        {
            if (OptaneStatus == null)
            {
                Status = OptaneStatusEnum.NotSupported;
                return;
            }
            WriteOptaneStatusInfo(OptaneStatus);
            WriteDiskPairsInfo();
            // A hung migration throws outside the try below, so it is reported as OptaneHangedCode
            // and not wrapped.
            if (OptaneStatus.CurrentOperationStatus != OptaneOperationStatusEnum.NoneOperation && OptaneStatus.MigrationHanged)
            {
                throw _exceptionRaiser.ThrowException(ErrorCode.OptaneHangedCode, "Migration Hang occured");
            }
            if (OptaneStatus.ConcatenationState == OptaneVolumeConcatStateEnum.Hanged)
            {
                Status = OptaneStatusEnum.VolumeConcatenationHanged;
            }
            else
            {
                try
                {
                    // The new status is derived from the controller status and the previous one.
                    Status = OptaneStatus.GetOptaneStatusEnum(Status);
                    // Polling starts only when enabling or disabling has started and polling is
                    // not already running.
                    if (!_optanePolling.IsRunning)
                    {
                        if (Status == OptaneStatusEnum.DisablingStarted ||
                            Status == OptaneStatusEnum.EnablingStarted)
                        {
                            _optanePolling.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw _exceptionRaiser.ThrowException(ErrorCode.OptaneCheckStatusFailedCode, "Exception during get OptaneStatus",ex);
                }
            }
        }

        private void WriteDiskPairsInfo()
        {
            // Each pair is logged in its own try, so one unreadable pair does not stop the others
            // or the status update.
            foreach (var diskPair in OptaneControllerModel.DiskPairsModel)
            {
                try
                {
                    _logger.Info($"DiskPairInfo: SlowDiskId: {diskPair.SlowDisk.Id}, " +
                    $"FastDiskId: {diskPair.FastDisk.Id}, OptaneStatus: {diskPair.OptaneDiskPairStatus}");
                }
                catch (Exception ex)
                {
                    _logger.Warn("Error in getting disk pair info", ex);
                }
            }
        }

        private void WriteOptaneStatusInfo(IOptaneStatus status)
        {
            try
            {
                // A failure while building the status text is logged as a warning and does not
                // stop UpdateStatus.
                _logger.Info(status.GetOptaneStatusInfo());
            }
            catch (Exception ex)
            {
                _logger.Warn("Error in getting optane status info", ex);
            }
        }

        private void OnDisksChanged()
        {
            DisksChanged?.Invoke(this, EventArgs.Empty);
        }

        public async Task RefreshModel()
        {
            // The model updates through GetData only if this refresh raises DataRefreshed.
            await _refreshAction.TryRefreshData();
        }

        public void Dispose()
        {
            // Removes all three subscriptions made in the constructor. Until then, the event
            // sources keep a reference to this instance.
            _optanePolling.ProgressEvent -= ProgressEventHandler;
            _refreshAction.DataRefreshed -= GetData;
            _rstAnyEventProvider.RstAnyEvent -= RstAnyEventHandler;
        }
    }
}
