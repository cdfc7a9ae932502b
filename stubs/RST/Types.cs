// Stand-in for the Intel RST service library's data types (RST.Types): the enums and
// data interfaces that RstModels reads. The real library ships with the RST driver.
// Some values carry two names because the model files name one condition in two ways.
using System;
using System.Collections.Generic;

namespace RST.Types
{
    public enum RaidLevelEnum
    {
        RAIDLEVEL0 = 0,
        RAIDLEVEL1 = 1, RAID_LEVEL_1 = 1, R1 = 1, Raid1 = 1,
        RAIDLEVEL5 = 5, RAID_LEVEL_5 = 5, R5 = 5,
        RAID6 = 6,
        RAIDLEVEL10 = 10, RAID_LEVEL_10 = 10, R10 = 10,
        RAID60 = 60,
        RAIDLEVELIRRT = 100,
        Volume,
        PPL,
        Matrix,
        MatrixRaid,
        Partition,
        AT_LEVEL_AHCI,
        RESERVED,
        _Unknown,
    }

    public enum StripSizeEnum
    {
        None = 0, STRIPSIZE_INVALID = 0,
        STRIPSIZE_4KB = 4,
        STRIPSIZE_8KB = 8,
        STRIPSIZE_16KB = 16,
        STRIPSIZE_32KB = 32,
        STRIPSIZE_64KB = 64,
        STRIPSIZE_128KB = 128,
    }

    public enum DiskTypeEnum { SATA, NVME, SSD }

    public enum DeviceTypeEnum { DT_HARD_DISK, DT_CD_ROM, Physical }

    public enum DiskStateEnum
    {
        Normal = 0, Available = 0,
        STATE_MEMBER_DISK,
        Old,
        SmartPredFail,
        Ghost,
        NonDisk,
        Locked,
        LockedFailed,
        LockedOld,
    }

    public enum DiskUsageEnum
    {
        Data = 0, Available = 0,
        Spare,
        Elastic,
        MissingRaid0Array,
        MissingRaid1Array,
        Unknown,
    }

    public enum VolumeStateEnum
    {
        Normal = 0,
        Verifying, VOLUME_STATE_VERIFY = Verifying,
        VOLUME_STATE_VERIFY_AND_FIX,
        Initializing, ArrayUninitialized = Initializing,
        Rebuild,
        Degraded,
        DegradedVerifying,
        WriteDegradedNeedBackup,
        WritePassthrough,
        WriteThrough,
        WriteThroughDegradedVerify,
        Verify,
        VerifyNeedBackup,
        VerifyPassthrough,
        VerifyPassthrough2Disk,
        VerifyWriteDegradedNeedBackup,
        VerifyWriteThrough,
        Failed,
    }

    public enum VolumeCachePolicyEnum { Off, WriteThrough, WriteBack }

    public enum ControllerTypeEnum { VSTOR, RaidControllerPciEmbedded, ATAPI_AHCI }

    public enum ControllerFeaturesEnum
    {
        Raid,
        RaidManagement,
        HotSpare,
        MarkAsSpare,
        RebuildOnHotInsert,
        SupportForRaidOverSas,
        DiskLocationColumn,
        DiskLargerThenTwoTiBLargeMetadata,
        DiskLargerThenTwoTiBCrossMetadata,
        OROMSupportForSystemVolumeMigration,
        OemIatVmdDdfClear,
        OptaneSdr,
    }

    public enum ControllerFlagsEnum { RAID_Device, AHCI_Device }

    public enum RaidSizeAlgorithmEnum { Simple, Mirror, Parity, StripeOnMirrors }

    public enum PhySpeedEnum { Unknown, Gen1, Gen2, Gen3 }

    public enum PhyDeviceTypeEnum { Unknown, Storage, Atapi }

    public enum PcieBusWidthEnum
    {
        PcieBusWidth_UNKNOWN,
        PcieBusWidthBelowX1,
        PcieBusWidth_X1,
        PcieBusWidth_X2,
        PcieBusWidth_X4,
        PcieBusWidth_X8,
        PcieBusWidth_X16,
    }

    public enum PcieBusSpeedEnum { PcieBusSpeed_UNKNOWN, PcieBusSpeed_1_0, PcieBusSpeed_2_0, PcieBusSpeed_3_0 }

    public enum ArrayStateEnum { Normal, Degraded, Failed }

    public enum WriteCachePolicyEnum { Off, On }

    public enum LockSecuritySettingsEnum { Unlocked, Locked }

    public enum HybridNvmeDiskType { Raid, Global, NvmePart2, NvmePart3, TetonGlacierSlcCacheMemory, TetonGlacierTlcCacheMemory }

    public enum PartitionTypeEnum { None, MBR, GPT }

    public enum OptaneOperationStatusEnum
    {
        NoneOperation,
        Completed,
        Migration,
        Verification,
        Reconfiguration,
        Degraded,
        Failed,
        Missing,
        VolumeUndetermined,
    }

    public enum OptaneVolumeConcatStateEnum { NotConcatenated, FullyConcatenated, PartiallyHigherPriority, PartiallyLowerPriority, Hanged }

    public enum OptanePinningStatusEnum { Disabled, Enabled }

    public enum OptaneInitialDataLocationEnum : ulong { None = 0, FastDisk = 1 }

    public enum OptaneDiskPairStatusEnum { OptaneDiskPair_Status_No_Error, OptaneDiskPair_Status_Error }

    public enum SystemStatusEnum { Normal, Warning, Error }

    /// <summary>An error that the RST service reports with its own error number.</summary>
    public class RstDataExceptionBase : Exception
    {
        public RstDataExceptionBase(uint errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public uint ErrorCode { get; }
    }

    public interface IDisk
    {
        uint Id { get; }
        uint ControllerId { get; }
        uint ArrayId { get; }
        DiskTypeEnum Type { get; }
        DeviceTypeEnum DeviceType { get; }
        DiskStateEnum State { get; }
        DiskUsageEnum Usage { get; }
        ulong TotalSize { get; }
        bool IsSystemDisk { get; }
        int DiskAddressHost { get; }
        int DiskAddressPort { get; }
        int DiskAddressController { get; }
        int DiskAddressLun { get; }
        string Model { get; }
        string SerialNumber { get; }
        string FirmwareVersion { get; }
        uint PhysicalSectorSize { get; }
        uint LogicalSectorSize { get; }
        bool IsSsd { get; }
        bool IsSshd { get; }
        ulong BlockSize { get; }
        bool Smart { get; }
        uint CurrentSpeed { get; }
        uint NcqDepth { get; }
        LockSecuritySettingsEnum LockSecuritySettings { get; }
        WriteCachePolicyEnum WriteCachePolicy { get; }
        bool? DoesFirmwareNeedUpdate { get; }
        bool? IsOptaneModule { get; }
        bool HasPartition { get; }
        bool? WindowsFlushingEnabled_real { get; }
        bool? IsPrebootVisible { get; }
        bool? IsHmbSupported { get; }
        HybridNvmeDiskType? HybridNvmeDiskType { get; }
        uint? HDRaidSubClassCodeSwitchCounter { get; }
        bool? HDRaidSubClassCodeInRaid { get; }
    }

    public interface IVolume
    {
        uint Id { get; }
        uint ArrayId { get; }
        string Name { get; }
        ulong TotalSize { get; }
        VolumeStateEnum State { get; }
        RaidLevelEnum RaidLevel { get; }
        StripSizeEnum StripSize { get; }
        VolumeCachePolicyEnum CachePolicy { get; }
        bool IsSystemVolume { get; }
        bool IsInitialized { get; }
        bool? WindowsFlushingEnabled { get; }
        uint? PhysicalSectorSize { get; }
        uint? LogicalSectorSize { get; }
        uint? BadBlocks { get; }
        bool? IsAccelerated { get; }
        uint? DeviceNumber { get; }
        bool? IsRaidLevelSupported { get; }
        bool? IsExpandable { get; }
        bool? HasPartition { get; }
    }

    public interface IRaidArray
    {
        uint Id { get; }
        uint ControllerId { get; }
        string Name { get; }
        ArrayStateEnum State { get; }
        ulong TotalSize { get; }
        ulong FreeSize { get; }
        ulong MinDiskSize { get; }
        WriteCachePolicyEnum IsWriteCacheEnabled { get; }
        uint? NumberOfDisks { get; }
        uint? NumberOfVolumes { get; }
    }

    public interface IController
    {
        uint Id { get; }
        string Name { get; }
        uint ControllerScsiHost { get; }
        ControllerTypeEnum ControllerType { get; }
        HashSet<ControllerFeaturesEnum> SupportedFeatures { get; }
        HashSet<ControllerFlagsEnum> ControllerFlags { get; }
        ISet<RaidLevelEnum> SupportedRaidLevel { get; }
        ISet<StripSizeEnum> SupportedStripSize { get; }
        uint TotalDisksSupported { get; }
        uint TotalVolumesSupported { get; }
        uint DisksPerArraySupported { get; }
        uint VolumesPerArraySupported { get; }
        uint RemainingVolumeSlots { get; }
        uint OptaneNeededVolumeSlots { get; }
        int MajorDriverVersion { get; }
        int MinorDriverVersion { get; }
        int HotFixDriverVersion { get; }
        int BuildDriverVersion { get; }
        bool? RohiEnabled { get; }
    }

    public interface IRaidType
    {
        RaidLevelEnum RaidLevel { get; }
        uint MinDisks { get; }
        uint? MaxDisks { get; }
        RaidSizeAlgorithmEnum SizeAlgorithm { get; }
        bool IsRedundant { get; }
        IEnumerable<StripSizeEnum> SupportedStripSize { get; }
        List<StripSizeEnum> DefaultStripSizeSSD { get; }
        List<StripSizeEnum> DefaultStripSizeMix { get; }
        IEnumerable<RaidLevelEnum> SupportedMigrations { get; }
    }

    public interface IPhysicalInterface
    {
        uint Id { get; }
        uint DeviceId { get; }
        bool IsPopulated { get; }
        bool IsExternal { get; }
        PhySpeedEnum NegotiatedLinkSpeed { get; }
        PhyDeviceTypeEnum DeviceType { get; }
        int PhyAddressHost { get; }
        int PhyAddressController { get; }
        int PhyAddressPort { get; }
        int PhyAddressLun { get; }
        PcieBusWidthEnum? RemapPcieBusWidth { get; }
        PcieBusSpeedEnum? RemapPcieBusSpeed { get; }
    }

    public interface ISystemInfo
    {
        bool LPMStatus { get; }
        string OemReservedVolumeName { get; }
        List<string> SupportedActions { get; }
        SystemStatusEnum SystemStatus { get; }
    }

    public interface IOptaneInfo
    {
        uint ControllerID { get; }
        uint FastDiskHandle { get; }
        uint AcceleratedDiskHandle { get; }
        OptaneOperationStatusEnum OperationStatus { get; }
        OptaneInitialDataLocationEnum InitialDataLocation { get; }
        OptaneVolumeConcatStateEnum VolumeConcatState { get; }
        OptanePinningStatusEnum PinningStatus { get; }
        bool IsRestartRequired { get; }
        bool IsSupported { get; }
        bool IsSupported_CPU { get; }
        bool IsSupported_PCH { get; }
        bool IsSupported_OS { get; }
        bool IsSupported_Feature { get; }
        bool? IsSystemVolume { get; }
        uint? PhysicalSectorSize { get; }
        uint? LogicalSectorSize { get; }
    }

    public interface IOptaneDiskPair
    {
        uint FastDiskHandle { get; }
        uint SlowDiskHandle { get; }
        OptaneDiskPairStatusEnum OptaneDiskPairStatus { get; }
    }

    public interface IVolumeVolatile
    {
        uint Id { get; }
        uint ArrayId { get; }
        uint? MigrationProgress { get; }
    }

    public interface IVolatileOptaneMigrationProgress
    {
        uint ControllerScsiHost { get; }
        uint InitialMigrationProgress { get; }
        uint InitialBlockMigrationProgress { get; }
        uint InitialBootOptimizationProgress { get; }
    }

    public interface IOptaneOptimizationInfo
    {
        long LastOptimizationStart { get; }
        long LastOptimizationEnd { get; }
        long OptimizationStart { get; }
        bool IsMigrationInProgress { get; }
    }
}
