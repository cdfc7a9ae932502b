// Stand-in for the Intel RST service and driver (which cannot run here): the storage system's
// state objects, read from a JSON layout file. Each object implements the RST.Types interface
// it stands for; the values marked [JsonIgnore] are computed by RstService, not read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using RST.Types;

namespace RST.Service
{
    /// <summary>The long operations a volume can run.</summary>
    internal enum VolumeOperation { None, Verify, Initialize, Rebuild, Migrate }

    public class RstDisk : IDisk
    {
        public uint Id { get; set; }
        public uint ControllerId { get; set; }
        public uint ArrayId { get; set; }
        public DiskTypeEnum Type { get; set; }
        public DeviceTypeEnum DeviceType { get; set; }
        public DiskStateEnum State { get; set; }
        public DiskUsageEnum Usage { get; set; }
        public ulong TotalSize { get; set; }
        public bool IsSystemDisk { get; set; }
        public int DiskAddressHost { get; set; }
        public int DiskAddressPort { get; set; }
        public int DiskAddressController { get; set; }
        public int DiskAddressLun { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public uint PhysicalSectorSize { get; set; }
        public uint LogicalSectorSize { get; set; }
        public bool IsSsd { get; set; }
        public bool IsSshd { get; set; }
        public ulong BlockSize { get; set; }
        public bool Smart { get; set; }
        public uint CurrentSpeed { get; set; }
        public uint NcqDepth { get; set; }
        public LockSecuritySettingsEnum LockSecuritySettings { get; set; }
        public WriteCachePolicyEnum WriteCachePolicy { get; set; }
        public bool? DoesFirmwareNeedUpdate { get; set; }
        public bool? IsOptaneModule { get; set; }
        public bool HasPartition { get; set; }
        public bool? WindowsFlushingEnabled_real { get; set; }
        public bool? IsPrebootVisible { get; set; }
        public bool? IsHmbSupported { get; set; }
        public HybridNvmeDiskType? HybridNvmeDiskType { get; set; }
        public uint? HDRaidSubClassCodeSwitchCounter { get; set; }
        public bool? HDRaidSubClassCodeInRaid { get; set; }

        public RstDisk Clone() => (RstDisk)MemberwiseClone();
    }

    public class RstVolume : IVolume
    {
        public uint Id { get; set; }
        public uint ArrayId { get; set; }
        public string Name { get; set; }
        /// <summary>Bytes the volume occupies on every member disk of its array.</summary>
        public ulong PerDiskBytes { get; set; }
        public VolumeStateEnum State { get; set; }
        public RaidLevelEnum RaidLevel { get; set; }
        public StripSizeEnum StripSize { get; set; }
        public VolumeCachePolicyEnum CachePolicy { get; set; }
        public bool IsSystemVolume { get; set; }
        public bool IsInitialized { get; set; }
        public bool? WindowsFlushingEnabled { get; set; }
        public uint? PhysicalSectorSize { get; set; }
        public uint? LogicalSectorSize { get; set; }
        public uint? DeviceNumber { get; set; }
        public bool? HasPartition { get; set; }
        [JsonIgnore] public ulong TotalSize { get; set; }
        [JsonIgnore] public uint? BadBlocks { get; set; } = 0;
        [JsonIgnore] public bool? IsAccelerated { get; set; } = false;
        [JsonIgnore] public bool? IsRaidLevelSupported { get; set; } = true;
        [JsonIgnore] public bool? IsExpandable { get; set; }

        internal VolumeOperation Operation { get; set; }
        internal uint? Progress { get; set; }

        public RstVolume Clone() => (RstVolume)MemberwiseClone();
    }

    public class RstArray : IRaidArray
    {
        public uint Id { get; set; }
        public uint ControllerId { get; set; }
        public string Name { get; set; }
        public WriteCachePolicyEnum IsWriteCacheEnabled { get; set; }
        [JsonIgnore] public ArrayStateEnum State { get; set; }
        [JsonIgnore] public ulong TotalSize { get; set; }
        [JsonIgnore] public ulong FreeSize { get; set; }
        [JsonIgnore] public ulong MinDiskSize { get; set; }
        [JsonIgnore] public uint? NumberOfDisks { get; set; }
        [JsonIgnore] public uint? NumberOfVolumes { get; set; }

        public RstArray Clone() => (RstArray)MemberwiseClone();
    }

    public class RstController : IController
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public uint ControllerScsiHost { get; set; }
        public ControllerTypeEnum ControllerType { get; set; }
        public HashSet<ControllerFeaturesEnum> SupportedFeatures { get; set; } = new HashSet<ControllerFeaturesEnum>();
        public HashSet<ControllerFlagsEnum> ControllerFlags { get; set; } = new HashSet<ControllerFlagsEnum>();
        public ISet<RaidLevelEnum> SupportedRaidLevel { get; set; } = new HashSet<RaidLevelEnum>();
        public ISet<StripSizeEnum> SupportedStripSize { get; set; } = new HashSet<StripSizeEnum>();
        public uint TotalDisksSupported { get; set; }
        public uint TotalVolumesSupported { get; set; }
        public uint DisksPerArraySupported { get; set; }
        public uint VolumesPerArraySupported { get; set; }
        public uint OptaneNeededVolumeSlots { get; set; }
        public int MajorDriverVersion { get; set; }
        public int MinorDriverVersion { get; set; }
        public int HotFixDriverVersion { get; set; }
        public int BuildDriverVersion { get; set; }
        public bool? RohiEnabled { get; set; }
        [JsonIgnore] public uint RemainingVolumeSlots { get; set; }

        public RstController Clone()
        {
            var copy = (RstController)MemberwiseClone();
            copy.SupportedFeatures = new HashSet<ControllerFeaturesEnum>(SupportedFeatures);
            copy.ControllerFlags = new HashSet<ControllerFlagsEnum>(ControllerFlags);
            copy.SupportedRaidLevel = new HashSet<RaidLevelEnum>(SupportedRaidLevel);
            copy.SupportedStripSize = new HashSet<StripSizeEnum>(SupportedStripSize);
            return copy;
        }
    }

    public class RstRaidType : IRaidType
    {
        public RaidLevelEnum RaidLevel { get; set; }
        public uint MinDisks { get; set; }
        public uint? MaxDisks { get; set; }
        public RaidSizeAlgorithmEnum SizeAlgorithm { get; set; }
        public bool IsRedundant { get; set; }
        public IEnumerable<StripSizeEnum> SupportedStripSize { get; set; } = new List<StripSizeEnum>();
        public List<StripSizeEnum> DefaultStripSizeSSD { get; set; } = new List<StripSizeEnum>();
        public List<StripSizeEnum> DefaultStripSizeMix { get; set; } = new List<StripSizeEnum>();
        public IEnumerable<RaidLevelEnum> SupportedMigrations { get; set; } = new List<RaidLevelEnum>();

        public RstRaidType Clone()
        {
            var copy = (RstRaidType)MemberwiseClone();
            copy.SupportedStripSize = SupportedStripSize.ToList();
            copy.DefaultStripSizeSSD = DefaultStripSizeSSD.ToList();
            copy.DefaultStripSizeMix = DefaultStripSizeMix.ToList();
            copy.SupportedMigrations = SupportedMigrations.ToList();
            return copy;
        }
    }

    public class RstPort : IPhysicalInterface
    {
        public uint Id { get; set; }
        public uint DeviceId { get; set; }
        public bool IsPopulated { get; set; }
        public bool IsExternal { get; set; }
        public PhySpeedEnum NegotiatedLinkSpeed { get; set; }
        public PhyDeviceTypeEnum DeviceType { get; set; }
        public int PhyAddressHost { get; set; }
        public int PhyAddressController { get; set; }
        public int PhyAddressPort { get; set; }
        public int PhyAddressLun { get; set; }
        public PcieBusWidthEnum? RemapPcieBusWidth { get; set; }
        public PcieBusSpeedEnum? RemapPcieBusSpeed { get; set; }

        public RstPort Clone() => (RstPort)MemberwiseClone();
    }

    public class RstSystemInfo : ISystemInfo
    {
        public bool LPMStatus { get; set; }
        public string OemReservedVolumeName { get; set; }
        public List<string> SupportedActions { get; set; } = new List<string>();
        public SystemStatusEnum SystemStatus { get; set; }

        public RstSystemInfo Clone()
        {
            var copy = (RstSystemInfo)MemberwiseClone();
            copy.SupportedActions = SupportedActions.ToList();
            return copy;
        }
    }

    public class RstOptaneInfo : IOptaneInfo
    {
        public uint ControllerID { get; set; }
        public uint FastDiskHandle { get; set; }
        public uint AcceleratedDiskHandle { get; set; }
        public OptaneOperationStatusEnum OperationStatus { get; set; }
        public OptaneInitialDataLocationEnum InitialDataLocation { get; set; }
        public OptaneVolumeConcatStateEnum VolumeConcatState { get; set; }
        public OptanePinningStatusEnum PinningStatus { get; set; }
        public bool IsRestartRequired { get; set; }
        public bool IsSupported { get; set; }
        public bool IsSupported_CPU { get; set; }
        public bool IsSupported_PCH { get; set; }
        public bool IsSupported_OS { get; set; }
        public bool IsSupported_Feature { get; set; }
        public bool? IsSystemVolume { get; set; }
        public uint? PhysicalSectorSize { get; set; }
        public uint? LogicalSectorSize { get; set; }

        internal bool IsMigrating { get; set; }
        internal uint MigrationProgress { get; set; }

        public RstOptaneInfo Clone() => (RstOptaneInfo)MemberwiseClone();
    }

    public class RstOptaneDiskPair : IOptaneDiskPair
    {
        public uint FastDiskHandle { get; set; }
        public uint SlowDiskHandle { get; set; }
        public OptaneDiskPairStatusEnum OptaneDiskPairStatus { get; set; }

        public RstOptaneDiskPair Clone() => (RstOptaneDiskPair)MemberwiseClone();
    }

    public class RstSettings
    {
        public int ProgressTickMilliseconds { get; set; } = 100;
        public uint ProgressStepPercent { get; set; } = 5;
    }

    /// <summary>The JSON layout file: the storage system as it is when the service starts.</summary>
    public class RstLayout
    {
        /// <summary>Free text for the reader of the file.</summary>
        public string Comment { get; set; }
        public RstSettings Settings { get; set; } = new RstSettings();
        public RstSystemInfo SystemInfo { get; set; } = new RstSystemInfo();
        public List<RstController> Controllers { get; set; } = new List<RstController>();
        public List<RstRaidType> RaidTypes { get; set; } = new List<RstRaidType>();
        public List<RstDisk> Disks { get; set; } = new List<RstDisk>();
        public List<RstPort> Ports { get; set; } = new List<RstPort>();
        public List<RstArray> Arrays { get; set; } = new List<RstArray>();
        public List<RstVolume> Volumes { get; set; } = new List<RstVolume>();
        public List<RstOptaneInfo> OptaneInfos { get; set; } = new List<RstOptaneInfo>();
        public List<RstOptaneDiskPair> OptaneDiskPairs { get; set; } = new List<RstOptaneDiskPair>();

        private static readonly JsonSerializerOptions _options = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            UnmappedMemberHandling = JsonUnmappedMemberHandling.Disallow,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>Reads a layout file.</summary>
        public static RstLayout Read(string path)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("RST layout file not found", path);
            }
            return JsonSerializer.Deserialize<RstLayout>(File.ReadAllText(path), _options)
                ?? throw new InvalidDataException($"{path}: empty layout");
        }
    }
}
