/*
 * Holds one storage controller's properties and works out what each RAID level can do on it. The
 * constructor and Update copy the controller data, derive Mode from its flags, rebuild a private
 * map from RAID level to RaidTypeModel, and then raise Updated. The query methods (strip sizes,
 * disk limits, redundancy, size algorithm, migrations) look a level up in that map. They therefore
 * only answer for levels that were present after the last Update, and most of them throw for any
 * other level. Dispose sets a flag and hands the disk list to DisposeItems once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using RstInterfaces.Components;
using RstUtils;
using RST.Types;
using Autofac;
using Autofac.Features.AttributeFilters;
using System.Collections;

namespace RstModels.Components
{
    public class ControllerModel : IControllerModel
    {
        /// <summary>
        /// Rebuilt from scratch on every Update. It holds only levels that the controller reports
        /// and raidTypes describes. The indexer lookups below throw KeyNotFoundException for a
        /// level that is not in it.
        /// </summary>
        private Dictionary<RaidLevelEnum, RaidTypeModel> _supportedRaids;
        /// <summary>
        /// Assigned from the controller data in Update and read only by IsFeatureSupported.
        /// </summary>
        private HashSet<ControllerFeaturesEnum> _supportedFeatures;

        public ControllerModel(IController data, IEnumerable<IRaidType> raidTypes, IEnumerable<IDiskModel> disks)
        {
            // The constructor delegates to Update, so Updated is raised here too, but no handler
            // can be attached yet.
            Update(data, raidTypes, disks);
        }

        public event EventHandler Updated;

        public uint Id { get; private set; }

        public string Name { get; private set; }

        public uint ControllerScsiHost { get; private set; }

        public ControllerTypeEnum ControllerType { get; private set; }

        public uint TotalDisksSupported { get; private set; }

        public uint TotalVolumesSupported { get; private set; }

        public uint DisksPerArraySupported { get; private set; }

        public uint VolumesPerArraySupported { get; private set; }

        public int MajorDriverVersion { get; private set; }

        public int MinorDriverVersion { get; private set; }

        public int HotFixDriverVersion { get; private set; }

        public int BuildDriverVersion { get; private set; }

        /// <summary>
        /// Unlike the other properties, this has a public setter. Dispose passes whatever list it
        /// holds at that moment to DisposeItems.
        /// </summary>
        public IEnumerable<IDiskModel> DiskList { get; set; }

        public uint RemainingVolumeSlots { get; private set; }

        public uint OptaneNeededVolumeSlots { get; private set; }

        public bool IsDisposed { get; private set; }

        public bool? ROHIEnabled { get; private set; }

        public ControllerFlagsEnum Mode { get; private set; }

        public void Update(IController data, IEnumerable<IRaidType> raidTypes, IEnumerable<IDiskModel> disks)
        {
            _supportedFeatures = data.SupportedFeatures;
            this.Id = data.Id;
            this.Name = data.Name;
            this.ControllerScsiHost = data.ControllerScsiHost;
            this.ControllerType = data.ControllerType;
            this.DiskList = disks;
            this.TotalDisksSupported = data.TotalDisksSupported;
            this.TotalVolumesSupported = data.TotalVolumesSupported;
            this.DisksPerArraySupported = data.DisksPerArraySupported;
            this.VolumesPerArraySupported = data.VolumesPerArraySupported;
            this.MajorDriverVersion = data.MajorDriverVersion;
            this.MinorDriverVersion = data.MinorDriverVersion;
            this.HotFixDriverVersion = data.HotFixDriverVersion;
            this.BuildDriverVersion = data.BuildDriverVersion;
            this.RemainingVolumeSlots = data.RemainingVolumeSlots;
            this.OptaneNeededVolumeSlots = data.OptaneNeededVolumeSlots;
            this.ROHIEnabled = data.RohiEnabled;
            // Mode is AHCI_Device only when the flags contain that value; every other case gives
            // RAID_Device.
            Mode = ResolveControllerMode(data.ControllerFlags);
            // Runs after all scalar fields are set and before Updated is raised, so handlers see a
            // map that matches the new data.
            this.ResolveRaids(data.SupportedRaidLevel, data.SupportedStripSize, raidTypes);

            this.Updated?.Invoke(this, new EventArgs());
        }

        public IEnumerable<StripSizeEnum> GetSupportedStripSizes(RaidLevelEnum raidLevel)
        {
            return this._supportedRaids[raidLevel].SupportedStripSizes;
        }

        public StripSizeEnum GetDefaultStripSize(RaidLevelEnum raidLevel, IEnumerable<IDiskModel> diskList)
        {
            // A single non-SSD disk is enough to select the mixed table. An empty list selects the
            // SSD table and looks up index 0.
            bool anyHdd = diskList.Any(x => !x.IsSsd);

            try
            {
                if (anyHdd)
                {
                    // The table is indexed by disk count. With 3 disks, element [3] is read. If
                    // the count is past the end of the list, the List indexer throws
                    // ArgumentOutOfRangeException, which is caught below.
                    return _supportedRaids[raidLevel].DefaultStripSizeMix[diskList.Count()];
                }

                return _supportedRaids[raidLevel].DefaultStripSizeSSD[diskList.Count()];
            }
            catch (ArgumentOutOfRangeException)
            {
                // Only an out-of-range disk count maps to STRIPSIZE_INVALID. An unsupported
                // raidLevel still throws KeyNotFoundException from the dictionary lookup.
                return StripSizeEnum.STRIPSIZE_INVALID;
            }
        }

        public IEnumerable<RaidLevelEnum> GetControllerSupportedRaidLevels()
        {
            // RAID6 and RAID60 are left out of this list even when the controller supports them.
            // They stay in the map, so the other per-level queries still answer for them. ToList
            // returns a snapshot taken at call time.
            return this._supportedRaids.Keys
                       .Where(x => x != RaidLevelEnum.RAID6 && x != RaidLevelEnum.RAID60)
                       .ToList();
        }

        public int GetMinimumDiskAmount(RaidLevelEnum raidLevel)
        {
            return (int)this._supportedRaids[raidLevel].MinDisks;
        }

        public int GetMaximumDiskAmount(RaidLevelEnum raidLevel)
        {
            // MaxDisks is nullable, and the explicit cast of a null value throws
            // InvalidOperationException. Callers should only ask for levels that have a maximum.
            return (int)this._supportedRaids[raidLevel].MaxDisks;
        }

        public bool IsRaidRedundant(RaidLevelEnum raidLevel)
        {
            return this._supportedRaids[raidLevel].IsRedundant;
        }

        public RaidSizeAlgorithmEnum GetSizeAlgorithm(RaidLevelEnum raidLevel)
        {
            return this._supportedRaids[raidLevel].SizeAlgorithm;
        }

        public IEnumerable<RaidLevelEnum> GetSupportedMigrations(RaidLevelEnum raidLevel)
        {
            // Keeps only migration targets that the controller also supports. For example, targets
            // {RAID1, RAID5, RAID10} with controller levels {RAID0, RAID1, RAID5} yield RAID1 and
            // RAID5. Intersect is deferred and returns distinct values.
            return this._supportedRaids[raidLevel].SupportedMigration
                .Intersect(this._supportedRaids.Keys.ToList());
        }

        public bool IsFeatureSupported(ControllerFeaturesEnum feature)
        {
            return _supportedFeatures.Contains(feature);
        }

        public void Dispose()
        {
            // A repeated call returns here, so DisposeItems runs at most once per instance.
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;
            DiskList.DisposeItems();
        }

        /// <summary>
        /// For each level the controller reports, this takes the first raid type with that level
        /// and skips levels that have no description. Since the input is a set and the key equals
        /// the loop level, Add never meets a duplicate key.
        /// </summary>
        private void ResolveRaids(ISet<RaidLevelEnum> supportedRaidLevels, ISet<StripSizeEnum> supportedStripSizes, IEnumerable<IRaidType> raidTypes)
        {
            this._supportedRaids = new Dictionary<RaidLevelEnum, RaidTypeModel>();

            foreach (var raidLevel in supportedRaidLevels)
            {
                var raidType = raidTypes.FirstOrDefault(x => x.RaidLevel == raidLevel);
                if (raidType is null)
                {
                    continue;
                }

                var modelToAdd = new RaidTypeModel(raidType, supportedStripSizes);
                this._supportedRaids.Add(raidType.RaidLevel, modelToAdd);
            }
        }

        private ControllerFlagsEnum ResolveControllerMode(HashSet<ControllerFlagsEnum> controllerFlags)
        {
            // Returns AHCI_Device only when the set passes IsNotNull and contains AHCI_Device. A
            // set with only other flags gives RAID_Device.
            return controllerFlags.IsNotNull() && controllerFlags.Contains(ControllerFlagsEnum.AHCI_Device) ? ControllerFlagsEnum.AHCI_Device : ControllerFlagsEnum.RAID_Device;
        }

        /// <summary>
        /// Per-level capabilities, built from one raid type description and narrowed by the
        /// controller's strip sizes.
        /// </summary>
        private class RaidTypeModel
        {
            public RaidTypeModel(IRaidType raidType, ISet<StripSizeEnum> controllerSupportedStripSizes)
            {
                this.RaidLevel = raidType.RaidLevel;
                this.MinDisks = raidType.MinDisks;
                this.MaxDisks = raidType.MaxDisks;
                this.SizeAlgorithm = raidType.SizeAlgorithm;
                this.IsRedundant = raidType.IsRedundant;
                // Both default tables are stored as returned and are indexed by disk count in
                // GetDefaultStripSize.
                this.DefaultStripSizeMix = raidType.DefaultStripSizeMix;
                this.DefaultStripSizeSSD = raidType.DefaultStripSizeSSD;

                this.SupportedStripSizes = new HashSet<StripSizeEnum>(raidType.SupportedStripSize);
                // Strip sizes are those the raid type allows that the controller also supports.
                // For example, type sizes {A, B, C} and controller sizes {B, C, D} leave {B, C}.
                this.SupportedStripSizes.IntersectWith(controllerSupportedStripSizes);
                // Migrations are copied unfiltered here; GetSupportedMigrations narrows them to
                // the controller's levels at query time.
                this.SupportedMigration = new HashSet<RaidLevelEnum>(raidType.SupportedMigrations);
            }

            public RaidLevelEnum RaidLevel { get; set; }

            public uint MinDisks { get; set; }

            public uint? MaxDisks { get; set; }

            public RaidSizeAlgorithmEnum SizeAlgorithm { get; set; }

            public bool IsRedundant { get; set; }

            public HashSet<StripSizeEnum> SupportedStripSizes { get; set; }

            public List<StripSizeEnum> DefaultStripSizeSSD { get; set; }

            public List<StripSizeEnum> DefaultStripSizeMix { get; set; }

            public HashSet<RaidLevelEnum> SupportedMigration { get; set; }
        }
    }
}
