/*
 * Holds the settings gathered for a new RAID volume, bound to one controller for the object's
 * whole lifetime. Every choice is nullable and starts as null, meaning not yet chosen. The
 * selection model reads these values to restore earlier choices and writes them back.
 * MaxVolumeSize is not set in the constructor, so it also starts as null.
 */
using RstInterfaces.Components;
using RstInterfaces.RAID;
using RST.Types;
using System.Collections.Generic;

namespace RstModels.RAID
{
    public class RAIDDataModel : IRAIDDataModel
    {
        public RAIDDataModel(IControllerModel controllerModel)
        {
            ControllerModel = controllerModel;
            SelectedArray = null;
            BusType = null;
            RaidLevel = null;
            VolumeName = null;
            PreservationDisk = null;
            VolumeSize = null;
            SelectedDisks = null;
            StripSize = null;
            EnableWriteBackCache = null;
            InitializeParity = null;
        }

        public RaidLevelEnum? RaidLevel { get; set; }
        public DiskTypeEnum? BusType { get; set; }
        public string VolumeName { get; set; }
        public IEnumerable<IDiskModel> SelectedDisks { get; set; }
        public ulong? VolumeSize { get; set; }
        public ulong? MaxVolumeSize { get; set; }
        public StripSizeEnum? StripSize { get; set; }
        public bool? EnableWriteBackCache { get; set; }
        /// <summary>
        /// This property is get-only and set once in the constructor, so the controller cannot
        /// change after the object is created.
        /// </summary>
        public IControllerModel ControllerModel { get; }
        public IArrayModel SelectedArray { get; set; }
        public IDiskModel PreservationDisk { get; set; }
        public bool? InitializeParity { get; set; }
    }
}
