/*
 * Holds the editable state of a RAID volume being configured: selected disks, the preserved disk,
 * volume size bounds, strip size, write-back cache and parity initialization, all derived from one
 * IRAIDDataModel. The constructor reads the RAID level, loads strip sizes, filters candidate disks
 * from the controller and replays any selections already stored in the data model through the same
 * SelectDisk path a caller uses. SelectDisk and DeselectDisk each recount disks against the
 * controller's limits, then either disable features or recompute sizes, preservable disks,
 * write-back availability and strip size. GetConfig writes this state back into the shared data
 * model, and ResetConfig clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Features.AttributeFilters;
using RstUtils;
using RstUtils.Verifiers;
using RstInterfaces;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;

namespace RstModels.RAID
{
    using RST.Types;
    using RstInterfaces.RAID;
    using RstInterfaces.Verifiers;

    public class RAIDConfigurationModel : RstInterfaces.RAID.IRAIDConfigurationModel
    {
        private const int _generalMinDiskCount = 2;

        /// <summary>
        /// Value given to MinVolumeSize; it does not depend on the selected disks or the RAID
        /// level.
        /// </summary>
        private const ulong _generalMinVolumeSize = 2147483648;

        private IExceptionRaiser<HsaExceptionBase> _exceptionRaiser;

        /// <summary>
        /// Shared data model: read at construction, written by GetConfig and ResetConfig, and that
        /// same object is returned to callers.
        /// </summary>
        private IRAIDDataModel _config;

        private IControllerModel _controllerModel;

        private IVerifier<IDiskModel> _diskForRaidVerifier;

        private List<IDiskModel> _selectedDisks;

        /// <summary>
        /// Deferred LINQ query built by SetPreservableDisks, so CanBePreserved is re-evaluated
        /// against the current selection each time it is enumerated; null until SetPreservableDisks
        /// first runs.
        /// </summary>
        private IEnumerable<IDiskModel> _preservableDisks;

        /// <summary>
        /// Stays empty for levels without strip size support, in which case SelectStripSize falls
        /// back to the enum's default value.
        /// </summary>
        private IEnumerable<StripSizeEnum> _availableStripSizes = Enumerable.Empty<StripSizeEnum>();

        /// <summary>
        /// Deferred query over the controller's disk list, so each enumeration re-reads DiskList
        /// and re-runs the verifier.
        /// </summary>
        private IEnumerable<IDiskModel> _availableDisks;

        /// <summary>
        /// Copied from the data model once by InitRaidLevel; CountDisks, CanInitializeParity and
        /// EstimateArrayMaxSize use this copy, while SelectedRaidLevel re-reads the data model.
        /// </summary>
        private RaidLevelEnum _selectedRaidLevel;

        private IDiskModel _preservedDisk;

        /// <summary>
        /// Backing value for IsWriteBackCacheChecked; it reaches the data model only through
        /// GetConfig.
        /// </summary>
        private bool _enabledWriteBackCache;

        /// <summary>
        /// Backing value for IsInitializationParityChecked; it reaches the data model only through
        /// GetConfig.
        /// </summary>
        private bool _initializeParity;

        /// <summary>
        /// Call order matters: InitRaidLevel must run first because every later step reads
        /// _selectedRaidLevel, and CheckStripSizeSupport must precede InitDisks because replayed
        /// SelectDisk calls pick a strip size from AvailableStripSizes.
        /// </summary>
        public RAIDConfigurationModel(
            IRAIDDataModel config,
            IExceptionRaiser<HsaExceptionBase> exceptionRaiser,
            [KeyFilter(VerifiersEnum.DiskForRaidVerifier)] IVerifier<IDiskModel> diskForRaidVerifier)
        {
            this._exceptionRaiser = exceptionRaiser;
            this._config = config;
            this._controllerModel = this._config.ControllerModel;

            this._diskForRaidVerifier = diskForRaidVerifier;

            this._selectedDisks = new List<IDiskModel>();

            this.InitRaidLevel();
            this.CheckStripSizeSupport();
            this.InitDisks();
            this.InitStripSize();
            // InitDisks calls CountDisks only when it replays at least one stored disk, so this
            // call sets IsNotEnoughDisks for an empty selection whenever the controller's minimum
            // is above zero.
            this.CountDisks();

            if (this.IsNotEnoughDisks)
            {
                this.DisableFeatures();
            }
        }

        public bool IsNotEnoughDisks { get; private set; }

        public bool IsMaxDisksNumberSelected { get; private set; }

        public bool IsSystemDiskSelected { get; private set; }

        public bool IsVolumeSizeChangeEnable { get; private set; }

        public bool IsStripSizeSupported { get; private set; }

        public bool IsStripSizeEnabled { get; private set; }

        /// <summary>
        /// Reading this property has side effects: CanInitializeParity may force the parity checked
        /// state on or off.
        /// </summary>
        public bool IsInitializationParityEnable
        {
            get
            {
                return this.CanInitializeParity();
            }
        }

        public bool IsInitializationParityChecked { get; private set; }

        public bool IsWriteBackCacheChecked { get; private set; }

        /// <summary>
        /// True only when enough disks are selected and every selected disk has
        /// WindowsFlushingEnabled equal to false.
        /// </summary>
        public bool IsWriteBackCacheSupported
        {
            get
            {
                if (this.IsNotEnoughDisks)
                {
                    return false;
                }

                return this._selectedDisks.All(d => d.WindowsFlushingEnabled == false);
            }
        }

        public bool IsWriteBackCacheEnable { get; private set; }

        public bool IsDataPreservationEnabled { get; private set; }

        /// <summary>
        /// Depends only on the level read from the data model; disk count and preservation are
        /// applied separately by CanInitializeParity.
        /// </summary>
        public bool IsInitializationParitySupported
        {
            get
            {
                return this.SelectedRaidLevel.Equals(RaidLevelEnum.RAIDLEVEL5) ||
                       this.SelectedRaidLevel.Equals(RaidLevelEnum.RAIDLEVEL1);
            }
        }

        public ulong MaxVolumeSize { get; private set; }

        public ulong MinVolumeSize { get; private set; }

        public ulong VolumeSize { get; private set; }

        public string VolumeName
        {
            get
            {
                return this._config.VolumeName;
            }
        }

        /// <summary>
        /// Calls Value on the data model's nullable level, relying on the null check InitRaidLevel
        /// made at construction.
        /// </summary>
        public RaidLevelEnum SelectedRaidLevel
        {
            get
            {
                return this._config.RaidLevel.Value;
            }
        }

        public IDiskModel PreservedDisk
        {
            get
            {
                return this._preservedDisk;
            }
        }

        public IEnumerable<IDiskModel> AvailableDisks
        {
            get
            {
                return this._availableDisks;
            }
        }

        public IEnumerable<IDiskModel> SelectedDisks
        {
            get
            {
                return this._selectedDisks;
            }
        }

        public IEnumerable<IDiskModel> PreservableDisks
        {
            get
            {
                return this._preservableDisks;
            }
        }

        public IEnumerable<StripSizeEnum> AvailableStripSizes
        {
            get
            {
                return this._availableStripSizes;
            }
        }

        public StripSizeEnum SelectedStripSize
        {
            get;
            private set;
        }

        /// <summary>
        /// Once the maximum is reached the disk is not added, but the recomputation below still
        /// runs. A selected system disk becomes the preserved disk and fixes the volume at the
        /// array maximum; otherwise sizes are recomputed and any earlier preserved disk is
        /// reapplied.
        /// </summary>
        public void SelectDisk(IDiskModel diskModel)
        {
            if (!this.IsMaxDisksNumberSelected)
            {
                this._selectedDisks.Add(diskModel);
                this.CountDisks();
            }

            this.CheckSystemDiskSelected();

            if (this.IsNotEnoughDisks)
            {
                this.DisableFeatures();
                return;
            }

            if (this.IsSystemDiskSelected)
            {
                this.IsVolumeSizeChangeEnable = false;
                // The first system disk in selection order is preserved; SetPreservedDisk itself
                // recomputes min and max size and sets VolumeSize to the maximum, so the else
                // branch's size calls are not needed here.
                this.SetPreservedDisk(this._selectedDisks.First(x => x.IsSystemDisk));
            }
            else
            {
                this.SetMinVolumeSize();
                this.SetMaxVolumeSize();
                this.VolumeSize = this.MaxVolumeSize;

                if (this._preservedDisk == null)
                {
                    this.IsVolumeSizeChangeEnable = true;
                }
                else
                {
                    // The preserved disk is still in the selection, so this reapplies it and locks
                    // the size again at the new maximum.
                    this.SetPreservedDisk(this._selectedDisks.FirstOrDefault(x => x == this._preservedDisk));
                }
            }

            this.SetPreservableDisks();
            this.IsWriteBackCacheEnable = this.CanSetWriteBackCache();
            // Strip size is re-chosen on every change because the controller's default is
            // requested with the current disk selection.
            this.IsStripSizeEnabled = true;
            this.SelectStripSize();
        }

        /// <summary>
        /// Removing the preserved disk clears preservation before sizes are recomputed, so the
        /// volume size becomes editable again. Removing a disk that is not selected still runs the
        /// full recomputation.
        /// </summary>
        public void DeselectDisk(IDiskModel diskModel)
        {
            this._selectedDisks.Remove(diskModel);
            this.CountDisks();
            this.CheckSystemDiskSelected();

            if (this._preservedDisk == diskModel)
            {
                this._preservedDisk = null;
            }

            if (this.IsNotEnoughDisks)
            {
                this.DisableFeatures();
                return;
            }

            this.SetMinVolumeSize();
            this.SetMaxVolumeSize();
            this.VolumeSize = this.MaxVolumeSize;
            if (this._preservedDisk == null)
            {
                this.IsVolumeSizeChangeEnable = true;
            }
            else
            {
                this.SetPreservedDisk(this._selectedDisks.FirstOrDefault(x => x == this._preservedDisk));
                this.IsVolumeSizeChangeEnable = false;
            }

            this.SetPreservableDisks();
            this.IsWriteBackCacheEnable = this.CanSetWriteBackCache();
            this.IsStripSizeEnabled = true;
            this.SelectStripSize();
        }

        /// <summary>
        /// With nothing selected every disk passes; once the maximum is reached only
        /// already-selected disks pass. The size rules keep a system disk at the smallest capacity,
        /// which CanBePreserved requires: with 500 GB and 1 TB disks selected a 1 TB system disk is
        /// refused, and after a 500 GB system disk is in, a 250 GB disk is refused.
        /// </summary>
        public bool CanBeSelected(IDiskModel diskModel)
        {
            if (this._selectedDisks.Count > 0)
            {
                if (this.IsMaxDisksNumberSelected && !this._selectedDisks.Contains(diskModel))
                {
                    return false;
                }

                if (this.IsSystemDiskSelected && diskModel.TotalSize < this.GetSmallestSize())
                {
                    return false;
                }

                if (diskModel.IsSystemDisk && diskModel.TotalSize > this.GetSmallestSize())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Null clears preservation and unlocks the size; a disk locks VolumeSize to the recomputed
        /// maximum. While too few disks are selected only the field changes, leaving the values
        /// DisableFeatures set.
        /// </summary>
        public void SetPreservedDisk(IDiskModel diskModel)
        {
            this._preservedDisk = diskModel;

            if (!this.IsNotEnoughDisks)
            {
                this.SetMaxVolumeSize();
                this.SetMinVolumeSize();
                this.VolumeSize = this.MaxVolumeSize;
                this.IsVolumeSizeChangeEnable = diskModel == null;
            }
        }

        /// <summary>
        /// Qualifies only a selected, partitioned disk whose capacity equals the smallest selected
        /// capacity; Contains runs first, so GetSmallestSize is never reached on an empty
        /// selection, where Min would throw.
        /// </summary>
        public bool CanBePreserved(IDiskModel diskModel)
        {
            if (this._selectedDisks.Contains(diskModel) &&
                diskModel.TotalSize == this.GetSmallestSize() &&
                diskModel.HasPartition)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Raises InsufficientDiskSpace through the exception raiser whenever size changes are
        /// locked, such as when a disk is preserved or too few disks are selected; the size is not
        /// compared with MinVolumeSize or MaxVolumeSize here.
        /// </summary>
        public void SetVolumeSize(ulong size)
        {
            if (this.IsVolumeSizeChangeEnable)
            {
                this.VolumeSize = size;
            }
            else
            {
                throw this._exceptionRaiser.ThrowException(ErrorCode.InsufficientDiskSpace);
            }
        }

        /// <summary>
        /// Needs both a level with strip support and enough selected disks, otherwise the same
        /// InsufficientDiskSpace error is raised.
        /// </summary>
        public void SetStripSize(StripSizeEnum stripSize)
        {
            if (this.IsStripSizeEnabled && this.IsStripSizeSupported)
            {
                this.SelectedStripSize = stripSize;
            }
            else
            {
                throw this._exceptionRaiser.ThrowException(ErrorCode.InsufficientDiskSpace);
            }
        }

        /// <summary>
        /// A null state counts as false; the field and the public property are set together so they
        /// hold the same value.
        /// </summary>
        public void SetVolumeInitialization(bool? state)
        {
            this._initializeParity = state ?? false;
            IsInitializationParityChecked = this._initializeParity;
        }

        public void SetWriteBackCache(bool? state)
        {
            this._enabledWriteBackCache = state ?? false;
            IsWriteBackCacheChecked = this._enabledWriteBackCache;
        }

        /// <summary>
        /// Copies the current state into the shared data model and returns that same instance, so
        /// other holders of it see these values.
        /// </summary>
        public IRAIDDataModel GetConfig()
        {
            this._config.SelectedDisks = this._selectedDisks;
            this._config.PreservationDisk = this._preservedDisk;
            this._config.VolumeSize = this.VolumeSize;
            this._config.StripSize = this.SelectedStripSize;
            this._config.MaxVolumeSize = this.MaxVolumeSize;
            this._config.EnableWriteBackCache = this._enabledWriteBackCache;
            this._config.InitializeParity = this._initializeParity;

            return this._config;
        }

        /// <summary>
        /// Clears only the selection-related fields of the shared data model; RaidLevel, VolumeName
        /// and MaxVolumeSize keep their values, and this model's own state is not changed.
        /// </summary>
        public IRAIDDataModel ResetConfig()
        {
            this._config.SelectedDisks = null;
            this._config.PreservationDisk = null;
            this._config.VolumeSize = null;
            this._config.StripSize = null;
            this._config.EnableWriteBackCache = null;
            this._config.InitializeParity = null;

            return this._config;
        }

        public bool CanGetConfig()
        {
            return !IsNotEnoughDisks;
        }

        /// <summary>
        /// Besides answering, this forces the checked state: RAID5 with five or more disks turns
        /// parity initialization on, while a preserved disk or any level other than RAID5 and RAID1
        /// turns it off. The second rule runs last and wins, so RAID5 with six disks and a
        /// preserved disk ends unchecked and returns false.
        /// </summary>
        public bool CanInitializeParity()
        {
            var isEnable = true;

            // Forcebly initialize RAID5 parity when 5 or more disks
            if (_selectedRaidLevel == RaidLevelEnum.RAIDLEVEL5 && _selectedDisks.Count > 4)
            {
                isEnable = false;
                this.SetVolumeInitialization(true);
            }

            // Forcebly prohibit initialize parity when a disk is preserved or the level is neither RAID5 nor RAID1
            if (PreservedDisk != null ||
                _selectedRaidLevel != RaidLevelEnum.RAIDLEVEL5 && _selectedRaidLevel != RaidLevelEnum.RAIDLEVEL1)
            {
                this.SetVolumeInitialization(false);
                isEnable = false;
            }

            return isEnable;
        }

        /// <summary>
        /// Limits come from the controller for the cached level. With a minimum of 3 and a maximum
        /// of 4, two disks set only IsNotEnoughDisks, three set neither flag, and four set only
        /// IsMaxDisksNumberSelected.
        /// </summary>
        void CountDisks()
        {
            IsMaxDisksNumberSelected = false;
            IsNotEnoughDisks = false;

            var minDisks = (uint)this._controllerModel.GetMinimumDiskAmount(this._selectedRaidLevel);
            var maxDisks = (uint)this._controllerModel.GetMaximumDiskAmount(this._selectedRaidLevel);

            if (this._selectedDisks.Count >= maxDisks)
            {
                IsMaxDisksNumberSelected = true;
            }

            if (this._selectedDisks.Count < minDisks)
            {
                IsNotEnoughDisks = true;
            }
        }

        /// <summary>
        /// Support is decided from the data model's level, but sizes are fetched for the cached
        /// _selectedRaidLevel and copied to a list; for unsupported levels the existing list is
        /// left as it was.
        /// </summary>
        bool CheckStripSizeSupport()
        {
            if (this._config.RaidLevel == RaidLevelEnum.RAIDLEVEL0 ||
                this._config.RaidLevel == RaidLevelEnum.RAIDLEVEL5 ||
                this._config.RaidLevel == RaidLevelEnum.RAIDLEVEL10)
            {
                this.IsStripSizeSupported = true;
                this._availableStripSizes = this._controllerModel.GetSupportedStripSizes(this._selectedRaidLevel).ToList();
            }
            else
            {
                this.IsStripSizeSupported = false;
            }

            return this.IsStripSizeSupported;
        }

        /// <summary>
        /// Puts the model in the too-few-disks state: zero size, every option locked and parity
        /// unchecked, while the write-back checked flag, selected strip size and MaxVolumeSize keep
        /// their last values.
        /// </summary>
        void DisableFeatures()
        {
            this.VolumeSize = 0;
            this.IsStripSizeEnabled = false;
            this.IsWriteBackCacheEnable = false;
            this.IsVolumeSizeChangeEnable = false;
            this.IsDataPreservationEnabled = false;
            this.SetVolumeInitialization(false);
        }

        /// <summary>
        /// Multiplies the smallest capacity by the number of data-bearing disks for the level. With
        /// four disks whose smallest is 1000: RAID0 gives 4000, RAID1 and IRRT 1000, RAID5 3000,
        /// RAID10 2000; RAID10 multiplies before halving, so five such disks give 2500. An empty
        /// selection or an unlisted level gives 0.
        /// </summary>
        ulong EstimateArrayMaxSize(IEnumerable<IDiskModel> selectedDisks)
        {
            ulong maxVolumeSize = 0;
            uint selectedDisksCount = (uint)selectedDisks.Count();

            if (selectedDisksCount > 0)
            {
                ulong maxSize = selectedDisks.Min(x => x.TotalSize);
                if (selectedDisksCount > 0)
                {
                    switch (this._selectedRaidLevel)
                    {
                        case RaidLevelEnum.RAIDLEVEL0:
                            maxVolumeSize = maxSize * selectedDisksCount;
                            break;
                        case RaidLevelEnum.RAIDLEVEL1:
                        case RaidLevelEnum.RAIDLEVELIRRT:
                            maxVolumeSize = maxSize;
                            break;
                        case RaidLevelEnum.RAIDLEVEL5:
                            maxVolumeSize = (maxSize * (selectedDisksCount - 1));
                            break;
                        case RaidLevelEnum.RAIDLEVEL10:
                            maxVolumeSize = (maxSize * selectedDisksCount / 2);
                            break;
                        case RaidLevelEnum.RESERVED:
                            maxVolumeSize = 0;
                            break;
                        default:
                            break;
                    }
                }
            }

            return maxVolumeSize;
        }

        /// <summary>
        /// Min throws on an empty selection, so callers must have at least one disk selected.
        /// </summary>
        ulong GetSmallestSize()
        {
            return this._selectedDisks.Min(x => x.TotalSize);
        }

        bool CheckSystemDiskSelected()
        {
            this.IsSystemDiskSelected = this._selectedDisks.FirstOrDefault(x => x.IsSystemDisk) != null;
            return this.IsSystemDiskSelected;
        }

        void SetMinVolumeSize()
        {
            this.MinVolumeSize = _generalMinVolumeSize;
        }

        void SetMaxVolumeSize()
        {
            this.MaxVolumeSize = this.EstimateArrayMaxSize(this._selectedDisks);
        }

        void SetPreservableDisks()
        {
            this._preservableDisks = this._selectedDisks.Where(x => this.CanBePreserved(x));
        }

        /// <summary>
        /// Candidates must match the data model's bus type and pass the disk verifier. Stored
        /// selections are replayed through SelectDisk, so the maximum count and system-disk
        /// preservation apply to them as they do to later calls.
        /// </summary>
        void InitDisks()
        {
            this._availableDisks = this._controllerModel.DiskList.Where(
                x => x.Type == this._config.BusType && this._diskForRaidVerifier.Validate(x));

            if (this._config.SelectedDisks != null)
            {
                foreach (IDiskModel disk in this._config.SelectedDisks)
                {
                    this.SelectDisk(disk);
                }
            }

            // A stored preservation disk is restored only if it still qualifies; restoring it
            // locks the size at the maximum, and returning here skips the stored VolumeSize.
            if (this._config.PreservationDisk != null &&
                this.CanBePreserved(this._config.PreservationDisk))
            {
                this.SetPreservedDisk(this._config.PreservationDisk);
                return;
            }

            if (this._config.VolumeSize != null)
            {
                // Goes through SetVolumeSize, which throws out of the constructor when size
                // changes are locked, for example when a replayed system disk became the preserved
                // disk or too few disks were stored.
                this.SetVolumeSize(this._config.VolumeSize.Value);
            }
        }

        /// <summary>
        /// Runs after InitDisks, so a stored strip size that is still available overrides whatever
        /// SelectStripSize chose during replay; otherwise an unavailable current choice is reset to
        /// None.
        /// </summary>
        void InitStripSize()
        {
            this.CheckStripSizeSupport();
            if (this.IsStripSizeSupported)
            {
                if (this._config.StripSize != null &&
                    this.AvailableStripSizes.Contains(this._config.StripSize.Value))
                {
                    this.SelectedStripSize = this._config.StripSize.Value;
                }
                else if (!this.AvailableStripSizes.Contains(this.SelectedStripSize))
                {
                    this.SelectedStripSize = StripSizeEnum.None;
                }
            }
        }

        /// <summary>
        /// True for an empty selection; a single disk with WindowsFlushingEnabled true blocks
        /// write-back.
        /// </summary>
        bool CanSetWriteBackCache()
        {
            bool canSetWriteBackCache = true;

            foreach (var disk in this._selectedDisks)
            {
                if (disk.WindowsFlushingEnabled == true)
                {
                    canSetWriteBackCache = false;
                    break;
                }
            }

            return canSetWriteBackCache;
        }

        /// <summary>
        /// A null level aborts construction with a plain Exception before any other state is built.
        /// </summary>
        void InitRaidLevel()
        {
            if (this._config.RaidLevel == null)
            {
                throw new Exception(@"Raid Level mustn't be null!");
            }

            _selectedRaidLevel = (RaidLevelEnum)this._config.RaidLevel;
        }

        /// <summary>
        /// The controller's default for the level and current disks is used whenever it is not
        /// None; otherwise a current choice found among AvailableStripSizes is kept, and failing
        /// that the first available size is taken, or the enum default when the list is empty.
        /// </summary>
        void SelectStripSize()
        {
            StripSizeEnum defaultStripSize = this._controllerModel.GetDefaultStripSize(SelectedRaidLevel, SelectedDisks);

            if (defaultStripSize != StripSizeEnum.None)
            {
                SelectedStripSize = defaultStripSize;
            }
            else if (!AvailableStripSizes.ContainsAny(x => x == SelectedStripSize))
            {
                SelectedStripSize = AvailableStripSizes.FirstOrDefault();
            }
        }
    }
}
