/*
 * Carries one Optane status change to event handlers: the new and previous status, a progress
 * value, and two flags worked out from the new status. IsProcessInProgress and
 * IsProcessIndeterminate are fixed lookups over NewStatus. Both throw, through the injected
 * raiser, for any value they do not list. The statuses that give true for IsProcessIndeterminate
 * (Migration, DiskHealthRecovery, Confirmation) are a subset of those that give true for
 * IsProcessInProgress. Valid, DiskHealthMonitoring, NotEnabled and AccelerationReEstablished are
 * in progress but not indeterminate.
 */
using RstInterfaces.Components;
using System;
using RstInterfaces.Exceptions;

namespace RstModels.Components
{
    ///<inheritdoc/>
    public class OptaneStatusChangedEventArgs : EventArgs, IOptaneStatusChangedEventArgs
    {
        /// <summary>
        /// Used only to build the exception thrown when NewStatus is missing from a lookup table.
        /// </summary>
        private IExceptionRaiser<HsaExceptionBase> _exceptionRaiser;

        /// <inheritdoc/>>
        public OptaneStatusChangedEventArgs(OptaneStatusEnum status, OptaneStatusEnum oldStatus, IExceptionRaiser<HsaExceptionBase> exceptionRaiser) : this(status, oldStatus, 0, exceptionRaiser)
        {
        }

        /// <inheritdoc/>>
        public OptaneStatusChangedEventArgs(OptaneStatusEnum status, OptaneStatusEnum oldStatus, uint progress, IExceptionRaiser<HsaExceptionBase> exceptionRaiser)
        {
            _exceptionRaiser = exceptionRaiser;
            NewStatus = status;
            OldStatus = oldStatus;
            // The shorter constructor chains here with progress 0, so events built without a
            // progress value report 0.
            Progress = progress;
        }

        ///<inheritdoc/>
        public OptaneStatusEnum NewStatus { get; }

        ///<inheritdoc/>
        public OptaneStatusEnum OldStatus { get; }

        ///<inheritdoc/>
        public uint Progress { get; }

        ///<inheritdoc/>
        public bool IsProcessInProgress
        {
            get
            {
                // Each known status is listed explicitly, so a value that is not listed reaches
                // default and throws instead of quietly returning false.
                switch (NewStatus)
                {
                    case OptaneStatusEnum.None:
                    case OptaneStatusEnum.Enabled:
                    case OptaneStatusEnum.Transition:
                    case OptaneStatusEnum.Familiar:
                    case OptaneStatusEnum.Disabled:
                    case OptaneStatusEnum.Undetermined:
                    case OptaneStatusEnum.Removed:
                    case OptaneStatusEnum.EnabledRestartRequired:
                    case OptaneStatusEnum.NotEnabledRestartRequired:
                    case OptaneStatusEnum.Errored:
                    case OptaneStatusEnum.LimitedAcceleration:
                    case OptaneStatusEnum.InitializationAndActivation:
                        return false;

                    case OptaneStatusEnum.Migration:
                    case OptaneStatusEnum.Valid:
                    case OptaneStatusEnum.DiskHealthMonitoring:
                    case OptaneStatusEnum.DiskHealthRecovery:
                    case OptaneStatusEnum.Confirmation:
                    case OptaneStatusEnum.NotEnabled:
                    case OptaneStatusEnum.AccelerationReEstablished:
                        return true;
                    default:
                        // The raiser supplies an exception for E_INVALIDARG, and the getter throws
                        // it, so reading the flag for an unlisted status never returns a value.
                        throw _exceptionRaiser.ThrowException(ErrorCode.E_INVALIDARG);
                }
            }
        }

        ///<inheritdoc/>
        public bool IsProcessIndeterminate
        {
            get
            {
                // Every status that returns true here also returns true from IsProcessInProgress.
                // For example, Migration gives true for both, while Valid gives true there and
                // false here.
                switch (NewStatus)
                {
                    case OptaneStatusEnum.None:
                    case OptaneStatusEnum.Enabled:
                    case OptaneStatusEnum.Valid:
                    case OptaneStatusEnum.Disabled:
                    case OptaneStatusEnum.DiskHealthMonitoring:
                    case OptaneStatusEnum.NotEnabled:
                    case OptaneStatusEnum.Undetermined:
                    case OptaneStatusEnum.EnabledRestartRequired:
                    case OptaneStatusEnum.NotEnabledRestartRequired:
                    case OptaneStatusEnum.Errored:
                    case OptaneStatusEnum.LimitedAcceleration:
                    case OptaneStatusEnum.InitializationAndActivation:
                    case OptaneStatusEnum.AccelerationReEstablished:
                    case OptaneStatusEnum.Transition:
                    case OptaneStatusEnum.Familiar:
                    case OptaneStatusEnum.Removed:
                        return false;

                    case OptaneStatusEnum.Migration:
                    case OptaneStatusEnum.DiskHealthRecovery:
                    case OptaneStatusEnum.Confirmation:
                        return true;

                    default:
                        // For unlisted values this throws the same E_INVALIDARG exception as
                        // IsProcessInProgress.
                        throw _exceptionRaiser.ThrowException(ErrorCode.E_INVALIDARG);
                }
            }
        }
    }
}
