/*
 * Observable model of one physical disk. Update fills the marked properties from the disk data
 * through AutoMap. When a port model is given, it then overlays the port-derived values (external
 * flag, link speed, port id, PCIe width and speed). After that it takes WindowsFlushingEnabled
 * from a separate data field, trims Model, logs and raises Updated. PCIe width is parsed from the
 * width enum's member name, and speed is a per-lane rate multiplied by that width. The firmware
 * setters normalise their incoming values, and Dispose only sets a flag.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using NLog;
using RstInterfaces.Components;
using RstInterfaces.Utils;
using RstUtils;
using RST.Types;
using Autofac;
using Autofac.Features.AttributeFilters;

namespace RstModels.Components
{
    public class DiskModel : IDiskModel
    {
        /// <summary>
        /// Sentinel returned for PCIe width or speed whenever a value cannot be determined.
        /// </summary>
        private const int UnknownPcieParameter = -1;

        private ILogger _logger;
        private bool _doesFirmwareNeedUpdate;
        private string _firmwareVersion;
        /// <summary>
        /// Used only by DiskAddressString to fetch its label texts.
        /// </summary>
        private IResourceFetcher _resourceFetcher;

        public DiskModel(IDisk data, IPortModel portModel, ILogger logger, IResourceFetcher resourceFetcher)
        {
            IsDisposed = false;
            // The fetcher and logger must be assigned before Update, because Update passes the
            // logger to AutoMap and logs through it.
            _resourceFetcher = resourceFetcher;
            _logger = logger;
            Update(data, portModel);
        }

        public void Update(IDisk data, IPortModel portModel)
        {
            // Runs first so that the port values and the flushing value assigned afterwards take
            // precedence over anything it set.
            AutoMap.MapProperties<IDisk, IDiskModel>(data, this, _logger);
            // Without a port model, the port-derived properties keep their previous values. On the
            // first call they stay at their defaults, where PcieBusWidth and PcieBusSpeed are 0
            // rather than -1.
            if (portModel != null)
            {
                IsExternal = portModel.IsExternal;
                NegotiatedLinkSpeed = portModel.NegotiatedLinkSpeed;
                PortModelId = portModel.Id;
                PcieBusWidth = GetPCIeWidth(portModel.RemapPcieBusWidth);
                PcieBusSpeed = GetPCIeSpeed(portModel.RemapPcieBusSpeed, portModel.RemapPcieBusWidth);
            }

            // Overrides the mapped WindowsFlushingEnabled with the data's separate _real field.
            WindowsFlushingEnabled = data.WindowsFlushingEnabled_real;

            //this doing observable model from DiskData, so map properties by model interface and not by data interface
            Model = Model.Trim();

            OnUpdated();
            // The logger is optional here, but it is still handed to AutoMap above.
            _logger?.Info($"DiskModel: Updated Disk ID:{data.Id} ");
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            // Only the flag changes; no references are released and the model stays readable.
            IsDisposed = true;
        }


        /// <summary>
        /// Provide detailed line speed for Optane disks in Mb/s.
        /// -1 is used when line speed is unknown
        /// </summary>
        /// <param name="pcieSpeed">Max PCIe line speed</param>
        /// <param name="pcieWidth">Max PCIe line width</param>
        /// <returns>PCIe line speed in Mb/s</returns>
        private int GetPCIeSpeed(PcieBusSpeedEnum? pcieSpeed, PcieBusWidthEnum? pcieWidth)
        {
            int pcieSpeedMb = 0;
            // Per-lane rates are 1.0 → 250, 2.0 → 500 and 3.0 → 1000. A null or any other speed
            // returns -1 at once, without looking at the width.
            switch (pcieSpeed)
            {
                case PcieBusSpeedEnum.PcieBusSpeed_1_0:
                    pcieSpeedMb = 250;
                    break;

                case PcieBusSpeedEnum.PcieBusSpeed_2_0:
                    pcieSpeedMb = 500;
                    break;

                case PcieBusSpeedEnum.PcieBusSpeed_3_0:
                    pcieSpeedMb = 1000;
                    break;

                default:
                    return UnknownPcieParameter;
            }

            // For example, generation 3.0 with a width of 4 gives 1000 × 4 = 4000. An unknown
            // width (-1) makes the product negative, which the next line turns into -1.
            pcieSpeedMb *= this.GetPCIeWidth(pcieWidth);

            return pcieSpeedMb < 0 ? UnknownPcieParameter : pcieSpeedMb;
        }

        /// <summary>
        /// Provide PCIe line width for Optane disks.
        /// -1 is used when PCIe width is unknown
        /// </summary>
        /// <param name="pcieWidth">Max PCIe line width</param>
        /// <returns>PCIe line width</returns>
        private int GetPCIeWidth(PcieBusWidthEnum? pcieWidth)
        {
            // This relies on the enum's numeric order: every value at or below PcieBusWidthBelowX1
            // counts as unknown. A null width fails both lifted comparisons and is handled by the
            // split check below.
            if ((pcieWidth <= PcieBusWidthEnum.PcieBusWidthBelowX1) || (pcieWidth == PcieBusWidthEnum.PcieBusWidth_UNKNOWN))
            {
                return UnknownPcieParameter;
            }

            // Member names of the form Prefix_X4 split into two parts. A null width's ToString
            // gives a single part and returns -1.
            var busWidth = pcieWidth.ToString().Split('_');

            if (busWidth.Length != 2)
            {
                return UnknownPcieParameter;
            }

            // Strips the leading X and parses the rest, so Prefix_X4 gives 4. A non-numeric
            // remainder makes Int32.Parse throw FormatException.
            return Int32.Parse(busWidth[1].TrimStart('X'));
        }

        private void OnUpdated()
        {
            Updated?.Invoke(this, new EventArgs());
        }

        #region IModelComponents


        [MapAttribute]
        public DiskTypeEnum Type { get; private set; }

        [MapAttribute]
        public DeviceTypeEnum DeviceType { get; private set; }

        [MapAttribute]
        public DiskStateEnum State { get; private set; }

        [MapAttribute]
        public DiskUsageEnum Usage { get; private set; }

        [MapAttribute]
        public ulong TotalSize { get; private set; }

        [MapAttribute]
        public bool IsSystemDisk { get; private set; }

        [MapAttribute]
        public int DiskAddressHost { get; private set; }

        [MapAttribute]
        public int DiskAddressPort { get; private set; }

        [MapAttribute]
        public int DiskAddressController { get; private set; }

        [MapAttribute]
        public int DiskAddressLun { get; private set; }

        [MapAttribute]
        public string Model { get; private set; }

        [MapAttribute]
        public uint Id { get; private set; }

        [MapAttribute]
        public uint PhysicalSectorSize { get; private set; }

        [MapAttribute]
        public uint LogicalSectorSize { get; private set; }

        [MapAttribute]
        public bool IsSsd { get; private set; }

        [MapAttribute]
        public bool IsSshd { get; private set; }

        [MapAttribute]
        public ulong BlockSize { get; private set; }

        [MapAttribute]
        public bool Smart { get; private set; }

        [MapAttribute]
        public uint CurrentSpeed { get; private set; }

        [MapAttribute]
        public uint ArrayId { get; private set; }


        [MapAttribute]
        public string FirmwareVersion
        {
            get
            {
                return _firmwareVersion;
            }
            private set
            {
                // Removes every character other than letters, digits, '.', '_', ',', '(', ')' and
                // '-'. For example, "1.0 A#" becomes "1.0A". Null stays null.
                _firmwareVersion = value != null
                    ? Regex.Replace(value, @"[^0-9a-zA-Z\._,()\-]", string.Empty)
                    : null;
            }
        }

        [MapAttribute]
        public uint NcqDepth { get; private set; }

        [MapAttribute]
        public LockSecuritySettingsEnum LockSecuritySettings { get; private set; }

        [MapAttribute]
        public string SerialNumber { get; private set; }

        [MapAttribute]
        public WriteCachePolicyEnum WriteCachePolicy { get; private set; }

        public string DiskAddressString
        {
            get
            {
                // Member disks show the N/A text for both controller and port instead of their
                // numbers. The labels are fetched from resources on every read.
                if (State == DiskStateEnum.STATE_MEMBER_DISK)
                {
                    return $"{_resourceFetcher.Fetch(ResourceKeys.Delimiter_MyStorage_ZD)} {_resourceFetcher.Fetch(ResourceKeys.Disk_StatusState_N_A)}, " +
                           $"{_resourceFetcher.Fetch(ResourceKeys.Delimiter_MyStorage_ZH)} {_resourceFetcher.Fetch(ResourceKeys.Disk_StatusState_N_A)}";
                }

                return
                    $"{_resourceFetcher.Fetch(ResourceKeys.Delimiter_MyStorage_ZD)} {DiskAddressController}, " +
                    $"{_resourceFetcher.Fetch(ResourceKeys.Delimiter_MyStorage_ZH)} {DiskAddressPort}";
            }
        }

        /// <summary>
        /// Declared nullable for the interface but stored as a plain bool. The setter turns null
        /// into false, so the getter never returns null.
        /// </summary>
        [MapAttribute]
        public bool? DoesFirmwareNeedUpdate
        {
            get
            {
                return _doesFirmwareNeedUpdate;
            }
            private set
            {
                if (value == false || value == null)
                {
                    _doesFirmwareNeedUpdate = false;
                    return;
                }

                _doesFirmwareNeedUpdate = true;
            }
        }

        #region OptaneMemory

        [MapAttribute]
        public bool? IsOptaneModule { get; private set; }

        [MapAttribute]
        public uint ControllerId { get; private set; }

        [MapAttribute]
        public bool HasPartition { get; private set; }

        public bool? IsExternal { get; private set; }

        public PhySpeedEnum NegotiatedLinkSpeed { get; private set; }

        public PartitionTypeEnum DiskPartitionType => throw new NotSupportedException();


        public bool IsOptaneMemoryDisk
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Set only from a port model in Update; it stays null if no port model was ever given.
        /// </summary>
        public uint? PortModelId { get; set; }

        #endregion
        #endregion
        public event EventHandler Updated;

        [MapAttribute]
        public bool? WindowsFlushingEnabled { get; private set; }

        [MapAttribute]
        public bool? IsPrebootVisible { get; private set; }

        [MapAttribute]
        public bool? IsHmbSupported { get; private set; }

        /// <summary>
        /// Holds the lane count from GetPCIeWidth: -1 when unknown, 0 if never set from a port.
        /// </summary>
        public int PcieBusWidth { get; private set; }

        public int PcieBusSpeed { get; private set; }

        [MapAttribute]
        public HybridNvmeDiskType? HybridNvmeDiskType { get; private set; }

        [MapAttribute]
        public uint? HDRaidSubClassCodeSwitchCounter { get; private set; }

        [MapAttribute]
        public bool? HDRaidSubClassCodeInRaid { get; private set; }

        public bool IsDisposed { get; private set; }
    }
}
