/*
 * Models a RAID array together with its disk and volume models. The full constructor stores the
 * shared array actions and two keyed verifiers, then runs Update. Update remaps the MapAttribute
 * properties from raw array data, replaces the disk and volume collections and raises Updated.
 * CanAddDiskToArray and CanAddVolumeToArray combine a busy check, a verifier and a support flag,
 * so callers can gate the matching Add calls, which forward to the actions. Dispose disposes the
 * disks and volumes once and drops the actions reference.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Autofac;
using Autofac.Features.AttributeFilters;
using NLog;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstInterfaces.Verifiers;
using RstUtils;
using RstUtils.Verifiers;
using System;

namespace RstModels.Components
{
    public class ArrayModel : IArrayModel, IUpdatable, IDisposable
    {
        private IArrayActions _arrayActions;

        private ILogger _logger;

        private IVerifier<IArrayModel> _arrayDisksExpansionVerifier;
        private IVerifier<IArrayModel> _arrayVolumeExpansionVerifier;

        /// <summary>
        /// This constructor only maps properties. Actions, verifiers, Disks and Volumes stay unset,
        /// so the Add, CanAdd and Dispose members rely on an instance built by the other
        /// constructor.
        /// </summary>
        public ArrayModel(IRaidArray data, ILogger logger)
        {
            _logger = logger;
            AutoMap.MapProperties<IRaidArray, IArrayModel>(data, this, logger);
        }

        /// <summary>
        /// The KeyFilter attributes let Autofac choose the verifier registered under each
        /// VerifiersEnum key, because both parameters have the same IVerifier&lt;IArrayModel&gt;
        /// type.
        /// </summary>
        public ArrayModel(IRaidArray data,
            IEnumerable<IDiskModel> diskModels,
            IEnumerable<IVolumeModel> volumeModels,
            IArrayActions arrayActions,
            ILogger logger,
			[KeyFilter(VerifiersEnum.ArrayDiskExpansionVerifier)]IVerifier<IArrayModel> arrayDisksExpansionVerifier,
            [KeyFilter(VerifiersEnum.ArrayVolumeExpansionVerifier)] IVerifier<IArrayModel> arrayVolumeExpansionVerifier
        )
        {
            IsDisposed = false;
            _arrayActions = arrayActions;
            _logger = logger;
            _arrayDisksExpansionVerifier = arrayDisksExpansionVerifier;
            _arrayVolumeExpansionVerifier = arrayVolumeExpansionVerifier;

            // Update also raises Updated, but no handler can be attached while the constructor is
            // running, so this call only fills in state.
            Update(data, diskModels, volumeModels);
        }

        public event EventHandler Updated;

        [MapAttribute]
        public string Name { get; private set; }

        [MapAttribute]
        public UInt32 Id { get; private set; }

        [MapAttribute]
        public ArrayStateEnum State { get; private set; }

        [MapAttribute]
        public UInt64 TotalSize { get; private set; }

        [MapAttribute]
        public UInt64 FreeSize { get; private set; }

        [MapAttribute]
        public WriteCachePolicyEnum IsWriteCacheEnabled { get; private set; }

        [MapAttribute]
        public UInt64 MinDiskSize { get; private set; }

        [MapAttribute]
        public uint? NumberOfDisks { get; private set; }

        [MapAttribute]
        public uint? NumberOfVolumes { get; private set; }

        [MapAttribute]
        public UInt32 ControllerId { get; private set; }

        public IEnumerable<IDiskModel> Disks { get; set; }

        public IEnumerable<IVolumeModel> Volumes { get; set; }
        
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Each call replaces the disk and volume collections rather than merging them, and
        /// notifies subscribers after the properties are remapped.
        /// </summary>
        public void Update(IRaidArray data, IEnumerable<IDiskModel> diskModels, IEnumerable<IVolumeModel> volumeModels)
        {
            AutoMap.MapProperties<IRaidArray, IArrayModel>(data, this, _logger);
            Disks = diskModels;
            Volumes = volumeModels;
            OnUpdated();
        }

        public async Task<bool> AddDiskToArray(IEnumerable<IDiskModel> disks)
        {
            // The array and the chosen disks go to the action as one tuple, and the action's own
            // success flag is returned.
            return await _arrayActions.AddDiskToArrayAction
                .InvokeAsyc((this, disks));
        }

        public bool CanAddDiskToArray()
        {
            // Short-circuiting stops at IsBusy before the verifier runs, and the verifier runs
            // before the support flag is read.
            return !_arrayActions.IsBusy
                && _arrayDisksExpansionVerifier.Validate(this)
                && _arrayActions.AddDiskToArrayAction.IsSupported;
        }

       

        public async Task<bool> AddVolumeToArray(RaidLevelEnum raidLevel, string volumeName)
        {
	        return await _arrayActions.AddVolumeToArrayAction
		        .InvokeAsyc((this, raidLevel, volumeName));
        }

        public bool CanAddVolumeToArray()
        {
	        return !_arrayActions.IsBusy
	               && _arrayVolumeExpansionVerifier.Validate(this)
	               && _arrayActions.AddVolumeToArrayAction.IsSupported;
        }

        public void Dispose()
        {
            // This guard turns repeated Dispose calls into no-ops, so volumes and disks are
            // disposed only once.
            if(IsDisposed)
                return;
            IsDisposed = true;
            Volumes.DisposeItems();
            Disks.DisposeItems();
            _arrayActions = null;
        }

        private void OnUpdated()
        {
            // When nobody is subscribed, the null-conditional operator skips the call.
            Updated?.Invoke(this, new EventArgs());
        }
    }
}
