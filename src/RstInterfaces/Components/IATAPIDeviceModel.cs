/*
 * Read-only data of an ATAPI device: link speed, type, port, identity and firmware. Unlike disks,
 * it has no Update method or Updated event.
 */
using RST.Types;

namespace RstInterfaces.Components
{
    /// <summary>
    /// An ATAPI device (optical drive).
    /// </summary>
    public interface IATAPIDeviceModel
    {
        bool IsExternal { get; }
        PhySpeedEnum NegotiatedLinkSpeed { get; }
        string Model { get; }
        DeviceTypeEnum DeviceType { get; }
        int DiskAddressPort { get; }
        string SerialNumber { get; }
        string FirmwareVersion { get; }
    }
}
