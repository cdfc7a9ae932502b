using Protocol = RST.Types;
using System;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;

namespace RstModels.Components
{
    /// <summary>
    /// Snapshot of Optane state taken once at construction. GetOptaneStatusEnum combines it with a
    /// status the caller already holds.
    /// </summary>
    public class OptaneStatus : IOptaneStatus
    {
        private IExceptionRaiser<HsaExceptionBase> _exceptionRaiser;

        /// <summary>Initialize object with injected param</summary>>
        public OptaneStatus(Protocol.IOptaneInfo optaneInfo, Tuple<bool, bool> additionalChecks, IExceptionRaiser<HsaExceptionBase> exceptionRaiser)
        {
            _exceptionRaiser = exceptionRaiser;
            ControllerId = optaneInfo.ControllerID;
            CurrentOperationStatus = optaneInfo.OperationStatus;
            // Any nonzero initial data location counts as enabled, and zero counts as not enabled.
            IsOptaneEnabled = ((ulong)optaneInfo.InitialDataLocation != 0);
            MigrationHanged = false;
            ConcatenationState = optaneInfo.VolumeConcatState;
            IsRestartRequired = optaneInfo.IsRestartRequired;
            PinningStatus = optaneInfo.PinningStatus;
            // Item1 holds the disk-pair check and Item2 the volume-slot check.
            HasSupported_DiskPairs = additionalChecks.Item1;
            HasEnoughVolumeSlots = additionalChecks.Item2;
            // Must stay after the assignments above, because GetIsSupportedOptane reads
            // HasEnoughVolumeSlots, HasSupported_DiskPairs, IsOptaneEnabled and IsRestartRequired.
            // Run earlier, it would see only false defaults.
            IsSupported_Optane = GetIsSupportedOptane(optaneInfo);
            IsSupported_CPU = optaneInfo.IsSupported_CPU;
            IsSupported_PCH = optaneInfo.IsSupported_PCH;
            IsSupported_OS = optaneInfo.IsSupported_OS;
            IsSupported_PreOs = optaneInfo.IsSupported_Feature;
        }

        /// <summary>Optane controller ID</summary>
        public uint ControllerId { get; }

        /// <summary>Current Optane operation status</summary>
        public Protocol.OptaneOperationStatusEnum CurrentOperationStatus { get; }

        /// <summary>Optane volume concatenation state</summary>
        public Protocol.OptaneVolumeConcatStateEnum ConcatenationState { get; }

        /// <summary>Current Optane volume pinning status</summary>
        public Protocol.OptanePinningStatusEnum PinningStatus { get; }

        /// <summary>Flag indicating that Optane is enabled</summary>
        public bool IsOptaneEnabled { get; }

        /// <summary>Flag indicating that migration process hanged</summary>
        public bool MigrationHanged { get; }

        /// <summary>Flag indicating that the user needs to restart his machine to apply Optane settings</summary>
        public bool IsRestartRequired { get; }

        /// <summary>Flag indicating that plug event error happened</summary>
        public bool EventErrorHappened { get; }

        /// <summary>Flag indicating whether Optane is generally supported</summary>
        public bool IsSupported_Optane { get; }

        /// <summary>Flag indicating whether this is Intel CPU platform supporting Optane</summary>
        public bool IsSupported_CPU { get; }

        /// <summary>Flag indicating whether this PCH supports Optane</summary>
        public bool IsSupported_PCH { get; }

        /// <summary>Flag indicating whether this OS version supports Optane</summary>
        public bool IsSupported_OS { get; }

        /// <summary>Flag indicating whether Optane is supported by the platform PreOS solution</summary>
        public bool IsSupported_PreOs { get; }

        /// <summary>Flag indicating whether platform has supported disk pairs in terms of different models and capacities</summary>
        public bool HasSupported_DiskPairs { get; }

        /// <summary>Flag indicating whether the platform has enough volume slots to apply Optane</summary>
        public bool HasEnoughVolumeSlots { get; }

        /// <summary>Returns string containing all the data contained in this object</summary>
        /// <returns>Info about the current Optane status</returns>
        public string GetOptaneStatusInfo()
        {
            // The support flags are left out of this text. Only state and error flags are listed.
            return $"OperationStatus: {CurrentOperationStatus}, "
                                + $"Hanged: {MigrationHanged}, "
                                + $"ConcatenationType: {ConcatenationState}, "
                                + $"IsRestartRequired: {IsRestartRequired}, "
                                + $"IsOptaneEnabled: {IsOptaneEnabled}, "
                                + $"EventErrorHappened: {EventErrorHappened}";
        }

        /// <summary>Get correct OptaneStatus based on current aggregated data about Optane</summary>
        /// <param name="status">Current status</param>
        /// <returns>New, calculated status</returns>
        public OptaneStatusEnum GetOptaneStatusEnum(OptaneStatusEnum status)
        {
            // Neither enabled nor supported returns Removed before the operation status is
            // checked, so even an unknown operation status does not throw here.
            if (!IsOptaneEnabled && !IsSupported_Optane)
            {
                return OptaneStatusEnum.Removed;
            }
            // Full concatenation replaces the incoming status before the switch. For a completed,
            // enabled volume it then goes through GetCorrectEnabledStatus, whose default turns it
            // back into Enabled.
            if (ConcatenationState == Protocol.OptaneVolumeConcatStateEnum.FullyConcatenated)
            {
                status = OptaneStatusEnum.LimitedAcceleration;
            }
            switch (CurrentOperationStatus)
            {
                case Protocol.OptaneOperationStatusEnum.Completed:
                    // NotEnabled, Disabled and Errored are kept, so a pending restart does not
                    // hide those end states.
                    if (IsRestartRequired && status != OptaneStatusEnum.NotEnabled && status != OptaneStatusEnum.Disabled && status != OptaneStatusEnum.Errored)
                    {
                        status = IsOptaneEnabled ? OptaneStatusEnum.EnabledRestartRequired : OptaneStatusEnum.DisabledRestartRequired;
                    }
                    // Applies both to the value just set above and to a DisabledRestartRequired
                    // passed in by the caller.
                    if (!IsOptaneEnabled && status == OptaneStatusEnum.DisabledRestartRequired)
                    {
                        status = OptaneStatusEnum.NotEnabledRestartRequired;
                    }
                    else
                    {
                        // Optane is off while the previous status still describes an enabled,
                        // not-enabled or removed state.
                        if (!IsOptaneEnabled && (status == OptaneStatusEnum.Enabled ||
                            status == OptaneStatusEnum.EnabledRestartRequired ||
                            status == OptaneStatusEnum.NotEnabled ||
                            status == OptaneStatusEnum.NotEnabledRestartRequired ||
                            status == OptaneStatusEnum.Removed))
                        {
                            status = OptaneStatusEnum.Familiar;
                        }
                        else
                        {
                            // Optane is on again after a Disabled or Errored status.
                            if (IsOptaneEnabled && (status == OptaneStatusEnum.Disabled || status == OptaneStatusEnum.Errored))
                            {
                                status = OptaneStatusEnum.AccelerationReEstablished;
                            }
                        }
                    }
                    // Runs after the restart mapping, so EnabledRestartRequired is refined too.
                    // Example: enabled, restart required, incoming Enabled, PartiallyLowerPriority
                    // gives EnabledRestartRequired, then InitializationAndActivation.
                    if (IsOptaneEnabled && (status == OptaneStatusEnum.Enabled ||
                            status == OptaneStatusEnum.EnabledRestartRequired ||
                            status == OptaneStatusEnum.NotEnabled ||
                            status == OptaneStatusEnum.NotEnabledRestartRequired ||
                            status == OptaneStatusEnum.Familiar ||
                            status == OptaneStatusEnum.LimitedAcceleration))
                    {
                        status = GetCorrectEnabledStatus();
                    }
                    break;
                // Every non-Completed operation status ignores the incoming status entirely.
                case Protocol.OptaneOperationStatusEnum.Reconfiguration:
                case Protocol.OptaneOperationStatusEnum.Degraded:
                    status = OptaneStatusEnum.Valid;
                    break;
                case Protocol.OptaneOperationStatusEnum.Failed:
                case Protocol.OptaneOperationStatusEnum.Missing:
                    status = OptaneStatusEnum.Undetermined;
                    break;
                case Protocol.OptaneOperationStatusEnum.Migration:
                case Protocol.OptaneOperationStatusEnum.Verification:
                    status = OptaneStatusEnum.Migration;
                    break;
                case Protocol.OptaneOperationStatusEnum.VolumeUndetermined:
                    status = OptaneStatusEnum.Transition;
                    break;
                default:
                    // Any operation status not listed raises E_INVALIDARG through the injected
                    // raiser.
                    throw _exceptionRaiser.ThrowException(ErrorCode.E_INVALIDARG);
            }
            return status;
        }

        /// <summary>Determines correct enabled status</summary>
        /// <returns>New status</returns>
        public OptaneStatusEnum GetCorrectEnabledStatus()
        {
            // FullyConcatenated and every unlisted state fall through to Enabled.
            switch (ConcatenationState)
            {
                case Protocol.OptaneVolumeConcatStateEnum.PartiallyHigherPriority:
                    return OptaneStatusEnum.LimitedAcceleration;
                case Protocol.OptaneVolumeConcatStateEnum.PartiallyLowerPriority:
                    return OptaneStatusEnum.InitializationAndActivation;
                default:
                    return OptaneStatusEnum.Enabled;
            }
        }

        /// <summary>Determine whether Optane is supported on current system</summary>
        /// <param name="optaneInfo">Info about Optane</param>
        /// <returns>Value indicating whether it is supported or not</returns>
        private bool GetIsSupportedOptane(Protocol.IOptaneInfo optaneInfo)
        {
            // Any non-Completed operation counts as supported, so it is never reported as Removed.
            // A completed one needs driver support, enough slots, and supported disk pairs, an
            // enabled state or a pending restart.
            return (optaneInfo.OperationStatus != Protocol.OptaneOperationStatusEnum.Completed) ||
                (optaneInfo.IsSupported && HasEnoughVolumeSlots && (HasSupported_DiskPairs || IsOptaneEnabled || IsRestartRequired));
        }
    }
}
