/*
 * A disk model is refreshed through Update from an IDisk and the IPortModel it sits on, and it
 * raises Updated. It exposes identity, address, size, sector and speed data, state and usage, and
 * membership through ArrayId and ControllerId. Several properties are nullable bools or ints, so a
 * value may be absent. Program prints Id, Model, Type, TotalSize, State and Usage.
 */
using System;
using RST.Types;

namespace RstInterfaces.Components
{
    /// <summary>
    /// A physical disk as the models show it.
    /// </summary>
    public interface IDiskModel : IDisposable
    {
        event EventHandler Updated;

        DiskTypeEnum Type { get; }
        DeviceTypeEnum DeviceType { get; }
        DiskStateEnum State { get; }
        DiskUsageEnum Usage { get; }
        ulong TotalSize { get; }
        bool IsSystemDisk { get; }
        /// <summary>
        /// The address has four parts (host, port, controller and LUN); DiskAddressString is a
        /// separate text property.
        /// </summary>
        int DiskAddressHost { get; }
        int DiskAddressPort { get; }
        int DiskAddressController { get; }
        int DiskAddressLun { get; }
        string Model { get; }
        uint Id { get; }
        uint PhysicalSectorSize { get; }
        uint LogicalSectorSize { get; }
        bool IsSsd { get; }
        bool IsSshd { get; }
        ulong BlockSize { get; }
        bool Smart { get; }
        uint CurrentSpeed { get; }
        uint ArrayId { get; }
        string FirmwareVersion { get; }
        uint NcqDepth { get; }
        LockSecuritySettingsEnum LockSecuritySettings { get; }
        string SerialNumber { get; }
        WriteCachePolicyEnum WriteCachePolicy { get; }
        string DiskAddressString { get; }
        bool? DoesFirmwareNeedUpdate { get; }
        bool? IsOptaneModule { get; }
        uint ControllerId { get; }
        bool HasPartition { get; }
        bool? IsExternal { get; }
        PhySpeedEnum NegotiatedLinkSpeed { get; }
        PartitionTypeEnum DiskPartitionType { get; }
        /// <summary>
        /// Unlike the rest, these two are settable, so other code can mark Optane membership and
        /// link a port.
        /// </summary>
        bool IsOptaneMemoryDisk { get; set; }
        uint? PortModelId { get; set; }
        bool? WindowsFlushingEnabled { get; }
        bool? IsPrebootVisible { get; }
        bool? IsHmbSupported { get; }
        int PcieBusWidth { get; }
        int PcieBusSpeed { get; }
        HybridNvmeDiskType? HybridNvmeDiskType { get; }
        uint? HDRaidSubClassCodeSwitchCounter { get; }
        bool? HDRaidSubClassCodeInRaid { get; }
        bool IsDisposed { get; }

        /// <summary>
        /// The port model is passed in here, separately from the disk data.
        /// </summary>
        void Update(IDisk data, IPortModel portModel);
    }
}
