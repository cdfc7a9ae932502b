/*
 * Holds the properties of one physical port, filled at construction from a protocol
 * physical-interface record. The constructor stores the logger and calls Update, which hands the
 * record, this instance and the logger to RstUtils.AutoMap with IPortModel as the target type. The
 * properties tagged with RstUtils.Map have private setters and no other assignment in this class,
 * so their values come only from that mapping call.
 */
using Protocol = RST.Types;
using NLog;
using RstUtils;
using RstInterfaces.Components;

namespace RstModels.Components
{
    ///<inheritdoc/>
    public class PortModel : IPortModel
    {
        /// <summary>
        /// This must be set before Update runs, because the mapping call receives it.
        /// </summary>
        private ILogger _logger;

        ///<inheritdoc/>
        public PortModel(Protocol.IPhysicalInterface phyInfo, ILogger logger)
        {
            _logger = logger;
            Update(phyInfo);
        }

        ///<inheritdoc/>
        [RstUtils.Map]
        public bool IsPopulated { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public bool IsExternal { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public uint Id { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public Protocol.PhySpeedEnum NegotiatedLinkSpeed { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public Protocol.PhyDeviceTypeEnum DeviceType { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public uint DeviceId { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public int PhyAddressHost { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public int PhyAddressController { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public int PhyAddressPort { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public int PhyAddressLun { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public Protocol.PcieBusWidthEnum? RemapPcieBusWidth { get; private set; }

        ///<inheritdoc/>
        [RstUtils.Map]
        public Protocol.PcieBusSpeedEnum? RemapPcieBusSpeed { get; private set; }

        /// <summary>
        /// This has no caller other than the constructor, so within this class the port values are
        /// set once.
        /// </summary>
        private void Update(Protocol.IPhysicalInterface phyInfo)
        {
            RstUtils.AutoMap.MapProperties<Protocol.IPhysicalInterface, IPortModel>(phyInfo, this, _logger);
        }
    }
}
