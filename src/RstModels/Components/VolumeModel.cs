/*
 * Wraps one RAID volume record in a model that can be queried and acted on. Update fills the
 * mapped properties from a protocol volume. The Can methods combine the action set's busy flag,
 * per-action support, the volume's state and injected verifiers. The async methods hand this model
 * to the matching action. Two sources feed the single Updated event: the action set's StatusChange
 * and the polling helper's progress reports, which also set OperationProgress. Update must run
 * before IsOemReservedVolume is computed in the constructor, since that comparison uses the mapped
 * Name.
 */
using RstInterfaces.ActivityManagement;
using Protocol = RST.Types;
using RstInterfaces.Components;
using RstInterfaces.Verifiers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using Autofac.Features.AttributeFilters;
using RstUtils;
using RstUtils.Verifiers;

namespace RstModels.Components
{
    ///<inheritdoc/>
    public class VolumeModel : IVolumeModel, IUpdatable, IDisposable
    {
        /// <summary>
        /// Holds the actions this model invokes. Its IsBusy flag gates most Can checks, and its
        /// StatusChange event is forwarded as Updated.
        /// </summary>
        private IVolumeActions _volumeActions;
        /// <summary>
        /// Set while a delete is awaited, then left holding the delete result, so CanDelete stays
        /// false after a delete that reports success.
        /// </summary>
        private bool _isDeleteInProgress;
        private ILogger _logger;
        /// <summary>
        /// Progress source for long operations. It is started with this volume's Id and disposed
        /// when it reports 100 or when the model is disposed.
        /// </summary>
        private IPolling<uint> _polling;
        private IVerifier<IVolumeModel> _increaseVolumeSizeVerifier;
        private IVerifier<IVolumeModel> _changeRaidTypeVerifier;
        private IVerifier<IVolumeModel> _markAsNormalVerifier;

        ///<inheritdoc/>
        public VolumeModel(IVolumeActions volumeActions,
                            Protocol.IVolume data,
                            ISystemInfoModel systemInfo,
                            [KeyFilter(VerifiersEnum.IncreaseVolumeSizeVerifier)] IVerifier<IVolumeModel> increaseVolumeSizeVerifier,
                            [KeyFilter(VerifiersEnum.ChangeRaidTypeVerifier)] IVerifier<IVolumeModel> changeRaidTypeVerifier,
                            [KeyFilter(VerifiersEnum.MarkVolumeAsNormalVerifier)] IVerifier<IVolumeModel> markAsNormalVerifier,
                            ILogger logger,
                            IPolling<uint> polling)
        {
            _volumeActions = volumeActions;
            // Subscribing here means every later status change of the actions raises Updated for
            // this model.
            _volumeActions.StatusChange += OnActionsStatusChanged;
            _polling = polling;
            _polling.ProgressEvent += OnPolling;
            _isDeleteInProgress = false;
            _logger= logger;
            // Autofac's KeyFilter picks the three verifiers from registrations keyed with the
            // VerifiersEnum values, so each check gets its own rule set.
            _increaseVolumeSizeVerifier = increaseVolumeSizeVerifier;
            _changeRaidTypeVerifier = changeRaidTypeVerifier;
            _markAsNormalVerifier = markAsNormalVerifier;

            Update(data);
            // Computed once, after Update has mapped Name. Later Update calls leave it unchanged.
            IsOemReservedVolume = (Name == systemInfo.OemReservedVolumeName);
        }
        ///<inheritdoc/>
        public event EventHandler Updated;

        ///<inheritdoc/>
        [RstUtils.Map]
        public string Name { get; private set; }
        
        ///<inheritdoc/>
        [RstUtils.Map]
        public ulong TotalSize { get; private set; }
        
        ///<inheritdoc/>
        [RstUtils.Map]
        public uint Id { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public uint ArrayId { get; private set; }
        
        ///<inheritdoc/>
        [RstUtils.Map]
        public Protocol.VolumeStateEnum State { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public Protocol.RaidLevelEnum RaidLevel { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public bool IsSystemVolume { get; private set; }
        
        ///<inheritdoc/>
        [RstUtils.Map]
        public bool? WindowsFlushingEnabled { get; private set; }
        
        ///<inheritdoc/>
        [RstUtils.Map]
        public uint? PhysicalSectorSize { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public uint? LogicalSectorSize { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public uint? BadBlocks { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public Protocol.VolumeCachePolicyEnum CachePolicy { get; private set; }
        
        ///<inheritdoc/>
        [RstUtils.Map]
        public Protocol.StripSizeEnum StripSize { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public bool IsInitialized { get; private set; }
        
        ///<inheritdoc/>
        public bool IsOemReservedVolume { get; private set; }

        ///<inheritdoc/>
        public bool IsExpandable { get; set; }


        ///<inheritdoc/>
        public bool HasPartition { get; set; }

        ///<inheritdoc/>
        public bool IsRaidLevelSupported { get; set; }
        
        ///<inheritdoc/>
        public bool IsPollingRunning { get { return _polling.IsRunning; } }

        ///<inheritdoc/>
        public bool IsActionPending { get { return _volumeActions.IsBusy; } }

        ///<inheritdoc/>
        public uint OperationProgress { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public bool? IsAccelerated { get; private set; }

        ///<inheritdoc/>
        public bool IsDisposed { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public uint? DeviceNumber { get; private set; }

        /// <inheritdoc/>
        public void Update(Protocol.IVolume data)
        {
            // Fills the Map-tagged properties from data through the shared mapping helper. The
            // three flags below are set by hand because the protocol gives them as nullable while
            // the model keeps plain bools: a null becomes false, so a null IsExpandable gives
            // false.
            AutoMap.MapProperties<Protocol.IVolume, IVolumeModel>(data, this, _logger);
            IsRaidLevelSupported = (data.IsRaidLevelSupported.HasValue ? data.IsRaidLevelSupported.Value : false); 
            IsExpandable = (data.IsExpandable.HasValue ? data.IsExpandable.Value : false);
            HasPartition = (data.HasPartition.HasValue ? data.HasPartition.Value : false);
            // Raised after every update, including the one from the constructor, where no handler
            // can be attached yet.
            OnUpdated();
        }

        /// <inheritdoc/>
        public void StartPolling()
        {
            // The volume Id tells the polling helper what to track; its reports arrive through
            // OnPolling.
            _polling.Start(Id);
        }

        /// <inheritdoc/>
        public void StopPolling()
        {
            _polling.Stop();
        }

        /// <inheritdoc/>
        public bool CanRename()
        {
            return (!_volumeActions.IsBusy && State == Protocol.VolumeStateEnum.Normal && _volumeActions.RenameVolumeAction.IsSupported);
        }

        /// <inheritdoc/>
        public bool CanRepair()
        {
            switch (RaidLevel)
            {
                case Protocol.RaidLevelEnum.R1:
                case Protocol.RaidLevelEnum.R5:
                case Protocol.RaidLevelEnum.R10:
                    // Only R1, R5 and R10 qualify, and never for the OEM reserved volume. Busy
                    // state and action support are not consulted here.
                    return !IsOemReservedVolume;
                default:
                    return false;
            }
        }

        /// <inheritdoc/>
        public async Task<bool> Rename(string newName)
        {
            return await _volumeActions.RenameVolumeAction.InvokeAsyc((this, newName));
        }

        /// <inheritdoc/>
        public bool CanDelete()
        {
            // The system volume, Partition-level entries and a volume whose delete is pending or
            // has succeeded cannot be deleted.
            return (!_volumeActions.IsBusy && _volumeActions.DeleteVolumeAction.IsSupported && !IsSystemVolume &&
				 RaidLevel != Protocol.RaidLevelEnum.Partition && !_isDeleteInProgress);
        }

        /// <inheritdoc/>
        public async Task<bool> Delete()
        {
            // Setting the flag before awaiting keeps CanDelete false while the delete runs. The
            // result is then stored in the flag, so a false result allows another attempt.
            _isDeleteInProgress = true;
            return _isDeleteInProgress = await _volumeActions.DeleteVolumeAction.InvokeAsyc(this);
        }

        /// <inheritdoc/>
        public async Task<bool> Initialize()
        {
            return await _volumeActions.InitializeVolumeAction.InvokeAsyc(this);
        }

        /// <inheritdoc/>
        public async Task<bool> Verify()
        {
            return await _volumeActions.VerifyVolumeAction.InvokeAsyc(this);
        }

        /// <inheritdoc/>
        public bool CanVerify()
        {
            return (IsInitialized && State == Protocol.VolumeStateEnum.Normal && _volumeActions.VerifyVolumeAction.IsSupported);
        }

        /// <inheritdoc/>
        public void Cancel()
        {
            // The returned task is not awaited, so Cancel returns at once and the cancel action's
            // result or exception is not observed here.
            _volumeActions.CancelVolumeAction.InvokeAsyc(this);
        }

        /// <inheritdoc/>>
        public bool CanCancel()
        {
            // Cancelling is offered only while the volume is Initializing or Verifying and no
            // action is busy.
            return (!_volumeActions.IsBusy && (State == Protocol.VolumeStateEnum.Initializing || State == Protocol.VolumeStateEnum.Verifying)
				 && _volumeActions.CancelVolumeAction.IsSupported);
        }

        /// <inheritdoc/>
        public async Task<bool> IncreaseVolumeSize()
        {
            return await _volumeActions.VolumeExpandAction.InvokeAsyc(this);
        }

        /// <inheritdoc/>
        public bool CanIncreaseSize()
        {
            // Because && short-circuits, the verifier runs only when the actions are idle and
            // expansion is supported.
            return !_volumeActions.IsBusy && _volumeActions.VolumeExpandAction.IsSupported && _increaseVolumeSizeVerifier.Validate(this);
        }

        /// <inheritdoc/>
        public async Task<bool> MarkAsNormal()
        {
            return await _volumeActions.MarkAsNormalAction.InvokeAsyc(this);
        }

        /// <inheritdoc/>
        public bool CanMarkAsNormal()
        {
            // This relies only on the injected verifier; busy state and action support are not
            // checked here.
            return _markAsNormalVerifier.Validate(this);
        }

        /// <inheritdoc/>>
        public void Dispose()
        {
            // Repeat calls return early, so Dispose disposes the polling helper at most once.
            if(IsDisposed)
            {
                return;
            }
            IsDisposed = true;
            ((IDisposable)_polling).Dispose();
        }

        #region Private
        private void OnUpdated()
        {
            Updated?.Invoke(this, new EventArgs());
        }

        private void OnActionsStatusChanged(object sender, EventArgs e)
        {
            OnUpdated();
        }

        private void OnPolling(object sender, uint e)
        {
            // Each reported value is stored. At 100 the polling helper is disposed, and Updated is
            // raised either way so listeners see the final value.
            OperationProgress = e;
            if (OperationProgress == 100)
            {
                ((IDisposable)_polling).Dispose();
            }
            OnUpdated();
        }

        /// <inheritdoc/>
        public bool CanSetCachePolicy()
        {
            return (!_volumeActions.IsBusy && State == Protocol.VolumeStateEnum.Normal && _volumeActions.SetVolumeCachePolicyAction.IsSupported);
        }

        /// <inheritdoc/>>
        public async Task<bool> SetCachePolicy(Protocol.VolumeCachePolicyEnum policy)
        {
            // This repeats the guard, so a direct call while busy, outside Normal state or without
            // support returns false without invoking the action.
            if (!CanSetCachePolicy())
            {
                _logger.Info($"App is busy now.");
                return false;
            }

            _logger.Info($"Trying to set CacheMode to:{policy}");
            return await _volumeActions.SetVolumeCachePolicyAction.InvokeAsyc((this, policy));
        }

        /// <inheritdoc/>>
        public async Task<bool> SetWindowsFlushingStatus(bool status)
        {
            return await _volumeActions.SetVolumeWindowFlushingAction.InvokeAsyc((this, status));
        }

        /// <inheritdoc/>
        public async Task<bool> ChangeRaidType(Protocol.StripSizeEnum newStripSize, Protocol.RaidLevelEnum newRaidLevel,
            ulong newSizeInBytes, IEnumerable<IDiskModel> disks)
        {
            // This model, the strip size, the RAID level and the disks go to the action as one
            // tuple.
            return await _volumeActions.VolumeRaidChangeAction.InvokeAsyc((this, newStripSize, newRaidLevel, disks));
        }

        /// <inheritdoc/>
        public bool CanChangeRaidType()
        {
            // This check does not test IsBusy; only action support and the verifier decide.
            return _volumeActions.VolumeRaidChangeAction.IsSupported && _changeRaidTypeVerifier.Validate(this);
        }
        #endregion
    }
}
