/*
 * An Optane controller model joins a fast disk and a slow disk, their disk pairs and an
 * IOptaneStatus under one ControllerId. Update rebuilds all of these from an IOptaneInfo and the
 * models passed in, then raises Updated.
 */
using System;
using System.Collections.Generic;
using RST.Types;
using RstInterfaces.Verifiers;

namespace RstInterfaces.Components
{
    /// <summary>
    /// A controller with Optane memory: its disk pairs, disks and status.
    /// </summary>
    public interface IOptaneControllerModel
    {
        event EventHandler Updated;

        uint ControllerId { get; }
        IEnumerable<IOptaneDiskPairModel> DiskPairsModel { get; }
        IOptaneStatus OptaneStatus { get; }
        IDiskModel FastDisk { get; }
        IDiskModel SlowDisk { get; }
        OptaneVolumeConcatStateEnum OptaneVolumeConcatState { get; }
        bool? IsSystemVolume { get; }
        uint? PhysicalSectorSize { get; }
        uint? LogicalSectorSize { get; }
        OptaneInitialDataLocationEnum InitialDataLocation { get; }
        bool IsSafeDeviceRemovalSupported { get; }
        bool IsControllerInAhci { get; }
        bool IsSafeDeviceRemovalOff { get; }

        /// <summary>
        /// The verifier checks (feature, uint) tuples, letting Update test controller features
        /// while it refreshes.
        /// </summary>
        void Update(IOptaneInfo optaneInfo, IEnumerable<IOptaneDiskPairModel> pairs, IEnumerable<IDiskModel> disks,
            IOptaneStatus optaneStatus, IVerifier<(ControllerFeaturesEnum, uint)> controllerFeatureVerifier);
    }
}
