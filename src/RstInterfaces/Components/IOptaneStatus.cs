/*
 * Read-only Optane state of one controller: the current operation, concatenation and pinning
 * states, error and restart flags, and the support checks. The three methods turn this state into
 * an OptaneStatusEnum or a text.
 */
using RST.Types;

namespace RstInterfaces.Components
{
    /// <summary>
    /// The aggregated Optane state of a controller.
    /// </summary>
    public interface IOptaneStatus
    {
        uint ControllerId { get; }
        OptaneOperationStatusEnum CurrentOperationStatus { get; }
        OptaneVolumeConcatStateEnum ConcatenationState { get; }
        OptanePinningStatusEnum PinningStatus { get; }
        bool IsOptaneEnabled { get; }
        bool MigrationHanged { get; }
        bool IsRestartRequired { get; }
        bool EventErrorHappened { get; }
        /// <summary>
        /// Each IsSupported_ flag covers one requirement (Optane, CPU, PCH, OS, pre-OS); the Has
        /// flags cover disk pairs and volume slots.
        /// </summary>
        bool IsSupported_Optane { get; }
        bool IsSupported_CPU { get; }
        bool IsSupported_PCH { get; }
        bool IsSupported_OS { get; }
        bool IsSupported_PreOs { get; }
        bool HasSupported_DiskPairs { get; }
        bool HasEnoughVolumeSlots { get; }

        string GetOptaneStatusInfo();
        /// <summary>
        /// Takes a status and returns one, so the result depends on the value passed in.
        /// </summary>
        OptaneStatusEnum GetOptaneStatusEnum(OptaneStatusEnum status);
        OptaneStatusEnum GetCorrectEnabledStatus();
    }
}
