/*
 * Holds a fixed snapshot of an ATAPI device, built from disk data and, when supplied, data from
 * the port it sits on. All values are copied once in the constructor and cannot be changed
 * afterwards.
 */
using RST.Types;
using RstInterfaces.Components;

namespace RstModels.Components
{
    public class ATAPIDeviceModel : IATAPIDeviceModel
    {
        public ATAPIDeviceModel(IDisk data, IPortModel portModel)
        {
            // The port model may be null. IsExternal then stays false and NegotiatedLinkSpeed
            // keeps the default value of PhySpeedEnum.
            if(portModel != null)
            {
                IsExternal = portModel.IsExternal;
                NegotiatedLinkSpeed = portModel.NegotiatedLinkSpeed;
            }
            Model = data.Model;
            DeviceType = data.DeviceType;
            DiskAddressPort = data.DiskAddressPort;
            SerialNumber = data.SerialNumber;
            FirmwareVersion = data.FirmwareVersion;
        }

        public bool IsExternal { get; private set; }

        public PhySpeedEnum NegotiatedLinkSpeed { get; private set; }

        public string Model { get; private set; }

        public DeviceTypeEnum DeviceType { get; private set; }

        public int DiskAddressPort { get; private set; }

        public string SerialNumber { get; private set; }

        public string FirmwareVersion { get; private set; }
    }
}
