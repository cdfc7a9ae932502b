/*
 * Checks the rules that turn reported Optane information into a status, and the flags derived from
 * a status change, without calling the service. The OptaneStatus component is built directly from
 * a hand-filled info object. Its exception raiser comes from a test storage that Dispose releases,
 * and because xUnit creates a new instance for each test, each test gets its own storage.
 */
using System;
using RST.Service;
using RST.Types;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using Xunit;
using OptaneStatus = RstModels.Components.OptaneStatus;
using OptaneStatusChangedEventArgs = RstModels.Components.OptaneStatusChangedEventArgs;

namespace RstModels.Tests
{
    public sealed class OptaneRulesTests : IDisposable
    {
        private readonly TestStorage _storage = new TestStorage();

        [Theory]
        [InlineData(OptaneOperationStatusEnum.Reconfiguration, OptaneStatusEnum.Valid)]
        [InlineData(OptaneOperationStatusEnum.Degraded, OptaneStatusEnum.Valid)]
        [InlineData(OptaneOperationStatusEnum.Failed, OptaneStatusEnum.Undetermined)]
        [InlineData(OptaneOperationStatusEnum.Missing, OptaneStatusEnum.Undetermined)]
        [InlineData(OptaneOperationStatusEnum.Migration, OptaneStatusEnum.Migration)]
        [InlineData(OptaneOperationStatusEnum.Verification, OptaneStatusEnum.Migration)]
        [InlineData(OptaneOperationStatusEnum.VolumeUndetermined, OptaneStatusEnum.Transition)]
        public void AnOperationInProgressSetsTheStatus(OptaneOperationStatusEnum operation, OptaneStatusEnum expected)
        {
            // Every row passes Enabled as the current status, so only the operation varies:
            // Verification maps to Migration, and Failed and Missing both map to Undetermined.
            var info = new OptaneInfo { OperationStatus = operation, InitialDataLocation = OptaneInitialDataLocationEnum.FastDisk };

            Assert.Equal(expected, Status(info).GetOptaneStatusEnum(OptaneStatusEnum.Enabled));
        }

        [Theory]
        [InlineData(true, true, true, OptaneVolumeConcatStateEnum.NotConcatenated, OptaneStatusEnum.ReadyForEnabling, OptaneStatusEnum.Enabled)]
        [InlineData(true, false, true, OptaneVolumeConcatStateEnum.PartiallyHigherPriority, OptaneStatusEnum.Enabled, OptaneStatusEnum.LimitedAcceleration)]
        [InlineData(true, false, true, OptaneVolumeConcatStateEnum.PartiallyLowerPriority, OptaneStatusEnum.Enabled, OptaneStatusEnum.InitializationAndActivation)]
        [InlineData(false, true, true, OptaneVolumeConcatStateEnum.NotConcatenated, OptaneStatusEnum.Migration, OptaneStatusEnum.NotEnabledRestartRequired)]
        [InlineData(false, false, true, OptaneVolumeConcatStateEnum.NotConcatenated, OptaneStatusEnum.Enabled, OptaneStatusEnum.Familiar)]
        [InlineData(true, false, true, OptaneVolumeConcatStateEnum.NotConcatenated, OptaneStatusEnum.Disabled, OptaneStatusEnum.AccelerationReEstablished)]
        [InlineData(false, false, false, OptaneVolumeConcatStateEnum.NotConcatenated, OptaneStatusEnum.Enabled, OptaneStatusEnum.Removed)]
        [InlineData(false, false, true, OptaneVolumeConcatStateEnum.FullyConcatenated, OptaneStatusEnum.Migration, OptaneStatusEnum.LimitedAcceleration)]
        public void ACompletedOperationSettlesTheStatus(bool isEnabled, bool isRestartRequired, bool isSupported,
            OptaneVolumeConcatStateEnum concatenation, OptaneStatusEnum current, OptaneStatusEnum expected)
        {
            var info = new OptaneInfo
            {
                OperationStatus = OptaneOperationStatusEnum.Completed,
                InitialDataLocation = isEnabled ? OptaneInitialDataLocationEnum.FastDisk : OptaneInitialDataLocationEnum.None,
                IsRestartRequired = isRestartRequired,
                IsSupported = isSupported,
                VolumeConcatState = concatenation,
            };

            // For example, with acceleration off, no restart pending and the platform unsupported,
            // a current status of Enabled settles to Removed; the same off state with support
            // present gives Familiar instead.
            Assert.Equal(expected, Status(info).GetOptaneStatusEnum(current));
        }

        [Fact]
        public void AnUndefinedOperationIsRefused()
        {
            // Casting 99 yields an operation value that the rules have no case for.
            var info = new OptaneInfo { OperationStatus = (OptaneOperationStatusEnum)99 };

            var error = Assert.ThrowsAny<HsaExceptionBase>(() => Status(info).GetOptaneStatusEnum(OptaneStatusEnum.Enabled));
            // The refusal arrives through the raiser as an HsaExceptionBase that carries
            // E_INVALIDARG.
            Assert.Equal(ErrorCode.E_INVALIDARG, error.ErrorCode);
        }

        [Theory]
        [InlineData(OptaneStatusEnum.Enabled, false, false)]
        [InlineData(OptaneStatusEnum.Familiar, false, false)]
        [InlineData(OptaneStatusEnum.Valid, true, false)]
        [InlineData(OptaneStatusEnum.NotEnabled, true, false)]
        [InlineData(OptaneStatusEnum.AccelerationReEstablished, true, false)]
        [InlineData(OptaneStatusEnum.Migration, true, true)]
        [InlineData(OptaneStatusEnum.DiskHealthRecovery, true, true)]
        [InlineData(OptaneStatusEnum.Confirmation, true, true)]
        public void StatusChangeTellsWhetherAProcessRuns(OptaneStatusEnum status, bool isInProgress, bool isIndeterminate)
        {
            // Enabled and Familiar mean nothing is running. Valid, NotEnabled and
            // AccelerationReEstablished mean a process is running but is not indeterminate, and
            // Migration, DiskHealthRecovery and Confirmation mean a running process that is
            // indeterminate.
            var args = new OptaneStatusChangedEventArgs(status, OptaneStatusEnum.None, Raiser);

            Assert.Equal((isInProgress, isIndeterminate), (args.IsProcessInProgress, args.IsProcessIndeterminate));
        }

        [Fact]
        public void StatusChangeRefusesAnUnlistedStatus()
        {
            // Constructing the args with ReadyForEnabled succeeds; the refusal comes only when
            // either flag is read.
            var args = new OptaneStatusChangedEventArgs(OptaneStatusEnum.ReadyForEnabled, OptaneStatusEnum.None, Raiser);

            Assert.ThrowsAny<HsaExceptionBase>(() => args.IsProcessInProgress);
            Assert.ThrowsAny<HsaExceptionBase>(() => args.IsProcessIndeterminate);
        }

        /// <summary>
        /// Resolved from the test storage again on every access.
        /// </summary>
        private IExceptionRaiser<HsaExceptionBase> Raiser => _storage.Resolve<IExceptionRaiser<HsaExceptionBase>>();

        public void Dispose()
        {
            _storage.Dispose();
        }

        /// <summary>
        /// Every status under test gets the same second argument, a pair of true values.
        /// </summary>
        private OptaneStatus Status(IOptaneInfo info) => new OptaneStatus(info, Tuple.Create(true, true), Raiser);

        private class OptaneInfo : RstOptaneInfo
        {
            /// <summary>
            /// The defaults describe controller 3 with every support flag set, so each test fills
            /// in only the fields it varies; the Completed rows override IsSupported.
            /// </summary>
            public OptaneInfo()
            {
                ControllerID = 3;
                IsSupported = IsSupported_CPU = IsSupported_PCH = IsSupported_OS = IsSupported_Feature = true;
            }
        }
    }
}
