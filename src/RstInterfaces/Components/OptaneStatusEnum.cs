/*
 * The Optane states the models can show, from lack of support through enabling, migration and
 * disabling to error and health states. No values are given, so they count up from 0 in the order
 * listed.
 */
namespace RstInterfaces.Components
{
    /// <summary>
    /// The Optane memory status that the models show.
    /// </summary>
    public enum OptaneStatusEnum
    {
        /// <summary>
        /// None is 0 and therefore the default value of the enum.
        /// </summary>
        None,
        NotInitialized,
        NotSupported,
        NotEnabled,
        NotEnabledRestartRequired,
        ReadyForEnabled,
        ReadyForEnabling,
        EnablingStarted,
        EnablingFinished,
        Enabled,
        EnabledRestartRequired,
        DisablingStarted,
        DisablingFinished,
        Disabled,
        DisabledRestartRequired,
        Migration,
        Valid,
        Transition,
        Familiar,
        Undetermined,
        Removed,
        Errored,
        LimitedAcceleration,
        InitializationAndActivation,
        AccelerationReEstablished,
        DiskHealthMonitoring,
        DiskHealthRecovery,
        Confirmation,
        VolumeConcatenationHanged,
    }
}
