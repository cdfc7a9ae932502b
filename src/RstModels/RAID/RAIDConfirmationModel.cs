/*
 * Executes a confirmed RAID configuration: CreateVolume runs the create action on the shared data
 * model and, on success, locates the new volume, which InitializeParity and SetWriteBackCache then
 * act on, so both return (false, null) until a volume has been created. After these actions the
 * volume model is looked up again from a fresh array list. Refresh notifications are re-raised as
 * RefreshRaised until Dispose detaches the handler.
 */
namespace RstModels.RAID
{
    using RST.Types;
    using RstInterfaces;
    using RstInterfaces.ActivityManagement;
    using RstInterfaces.Components;
    using RstInterfaces.RAID;
    using RstInterfaces.Verifiers;
    using RstUtils.Verifiers;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System;

    public class RAIDConfirmationModel : RstInterfaces.RAID.IRAIDConfirmationModel, IDisposable
    {
        IRAIDActions _raidActions;

        IVolumeActions _volumeActions;

        IRAIDDataModel _config;

        IEnumerable<IArrayModel> _arrays;

        Func<IEnumerable<IArrayModel>> _arrayModelFunc;

        IVerifier<IRAIDDataModel> _raidDataModelVerifier;

        IRefreshAction _refreshAction;

        IVolumeModel _createdVolume;

        public RAIDConfirmationModel(
            IRAIDDataModel config,
            IRAIDActions raidActions,
            IVolumeActions volumeActions,
            IRefreshAction refreshAction,
            IVerifier<IRAIDDataModel> raidDataModelVerifier,
            Func<IEnumerable<IArrayModel>> arrayModelsFunc)
        {
            _raidActions = raidActions;
            _volumeActions = volumeActions;
            _config = config;
            _refreshAction = refreshAction;
            _raidDataModelVerifier = raidDataModelVerifier;
            _refreshAction.DataRefreshed += DataRefreshed;
            _arrayModelFunc = arrayModelsFunc;
        }

        public event EventHandler RefreshRaised;

        /// <summary>
        /// Needs the RAID actions idle, volume creation supported and the data model accepted by
        /// the verifier.
        /// </summary>
        public bool CanCreateVolume()
        {
            return !_raidActions.IsBusy &&
                    _raidActions.CreateVolumeAction.IsSupported && 
                    _raidDataModelVerifier.Validate(_config);
        }

        public async Task<(bool, IVolumeModel)> InitializeParity()
        {
            if (_config.InitializeParity == true && 
                this._createdVolume != null && 
                _volumeActions.InitializeVolumeAction.IsSupported)
            {
                var isSuccess = await _volumeActions.InitializeVolumeAction.InvokeAsyc(this._createdVolume);

                if (isSuccess)
                {
                    // The volume model is looked up again so callers receive its state after
                    // initialization.
                    SetCreatedVolume();

                    return (true, this._createdVolume);
                }
            }

            return (false, null);
        }

        public async Task<(bool, IVolumeModel)> SetWriteBackCache()
        {
            if (_config.EnableWriteBackCache == true && 
                this._createdVolume != null && 
                _volumeActions.SetVolumeCachePolicyAction.IsSupported)
            {
                var isSuccess = await _volumeActions.SetVolumeCachePolicyAction.InvokeAsyc((
                    this._createdVolume, VolumeCachePolicyEnum.WriteBack));

                // Looked up again even when the action fails, and the action's own result is
                // returned.
                SetCreatedVolume();

                return (isSuccess, this._createdVolume);
            }

            return (false, null);
        }

        /// <summary>
        /// Takes the first array whose disk ids include every selected disk id, then the volume
        /// named as in the data model; such an array must exist, and First throws when no volume
        /// has that name.
        /// </summary>
        public void SetCreatedVolume()
        {
            var usedDisks = _config.SelectedDisks.Select(d => d.Id);
            string volumeName = _config.VolumeName;
            _arrays = _arrayModelFunc();

            var usedArray = _arrays.Where(a => 
                                a.Disks.Select(d => d.Id).Intersect(usedDisks).Count() == usedDisks.Count()).FirstOrDefault();

            _createdVolume = usedArray.Volumes.First(v => v.Name.Equals(volumeName));
        }

        public async Task<(bool, IVolumeModel)> CreateVolume()
        {
            var result = await _raidActions.CreateVolumeAction.InvokeAsyc(_config);

            if (result)
            {
                SetCreatedVolume();
            }

            return (result, this._createdVolume);
        }

        public void Dispose()
        {
            _refreshAction.DataRefreshed -= DataRefreshed;
        }

        void DataRefreshed(object sender, EventArgs e)
        {
            // Re-raised with this model as sender and new empty event arguments.
            RefreshRaised?.Invoke(this, new EventArgs());
        }
    }
}
