/*
 * A controller port, read-only: population, physical address, link speed, device type and device
 * id.
 */
using RST.Types;

namespace RstInterfaces.Components
{
    /// <summary>
    /// A controller port, populated or empty.
    /// </summary>
    public interface IPortModel
    {
        bool IsPopulated { get; }
        bool IsExternal { get; }
        uint Id { get; }
        PhySpeedEnum NegotiatedLinkSpeed { get; }
        PhyDeviceTypeEnum DeviceType { get; }
        uint DeviceId { get; }
        int PhyAddressHost { get; }
        int PhyAddressController { get; }
        int PhyAddressPort { get; }
        int PhyAddressLun { get; }
        /// <summary>
        /// Nullable, so a port may report no remapped PCIe width or speed.
        /// </summary>
        PcieBusWidthEnum? RemapPcieBusWidth { get; }
        PcieBusSpeedEnum? RemapPcieBusSpeed { get; }
    }
}
