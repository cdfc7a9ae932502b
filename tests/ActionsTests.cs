/*
 * Runs the volume actions against a TestStorage and checks four behaviours. An action the service
 * does not list is unsupported, and a service refusal reaches the error handler instead of being
 * thrown. Only one action may run at a time. The invoker turns whatever an action throws into an
 * HsaExceptionBase error code.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RST.Service;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Exceptions;
using Xunit;

namespace RstModels.Tests
{
    public class ActionsTests
    {
        [Fact]
        public async Task AnActionTheServiceDoesNotListIsNotSupported()
        {
            // Removing the "VolumeDelete(uint)" entry together with its trailing comma leaves the
            // rest of the layout list well formed.
            var layout = TestStorage.LayoutWith(text => text.Replace("\"VolumeDelete(uint)\",", ""));
            using var storage = new TestStorage(layout);
            File.Delete(layout);
            var data = storage.Volume("Data");

            Assert.False(storage.Resolve<IVolumeActions>().DeleteVolumeAction.IsSupported);
            Assert.False(data.CanDelete());
            // An unsupported Delete returns false instead of throwing, and the supported Rename
            // still works.
            Assert.False(await data.Delete());
            Assert.True(data.CanRename());
            Assert.Contains(storage.Cache.VolumeModels, x => x.Name == "Data");
        }

        [Fact]
        public async Task ARefusedRequestHandsTheServiceErrorToTheHandler()
        {
            using var storage = new TestStorage();

            // The service refuses this rename. Rename returns false, the error is passed to the
            // handler once, and the cached volume keeps its old name.
            Assert.False(await storage.Volume("Data").Rename("System"));

            var error = Assert.IsAssignableFrom<HsaExceptionBase>(Assert.Single(storage.Errors.Handled));
            Assert.Equal(RstErrors.InvalidName, (uint)error.ErrorCode);
            Assert.Contains(storage.Cache.VolumeModels, x => x.Name == "Data");
        }

        [Fact]
        public async Task ASecondActionIsRefusedWhileOneRuns()
        {
            using var storage = new TestStorage();
            var invoker = storage.Resolve<IActionInvoker>();
            var status = storage.Resolve<IVolumeActions>();
            using var release = new ManualResetEventSlim();

            // The first action blocks on the event, so it is still running while the busy checks
            // below run. It is awaited only after the event is set.
            var first = invoker.InvokeAction(() => { release.Wait(); return 0u; });
            Assert.True(status.IsBusy);
            Assert.False(storage.Volume("Data").CanRename());
            // Trying a second action while one runs returns false and hands the handler
            // HSA_MUTLIPLE_ACTIONS_NOT_SUPPORTED. The first action stays busy.
            Assert.False(await invoker.TryInvokeAction(() => 0u));
            var error = Assert.IsAssignableFrom<HsaExceptionBase>(Assert.Single(storage.Errors.Handled));
            Assert.Equal(ErrorCode.HSA_MUTLIPLE_ACTIONS_NOT_SUPPORTED, error.ErrorCode);
            Assert.True(status.IsBusy);

            release.Set();
            await first;
            Assert.False(status.IsBusy);
        }

        [Fact]
        public async Task TheInvokerMapsWhatTheActionThrowsToAnErrorCode()
        {
            using var storage = new TestStorage();
            var invoker = storage.Resolve<IActionInvoker>();

            // A service exception keeps its RST number as the error code. Any other exception
            // becomes Unexpected and is kept as the inner exception. In both cases the busy flag
            // is cleared after the action fails.
            var serviceError = await Assert.ThrowsAnyAsync<HsaExceptionBase>(() => invoker.InvokeAction(() => throw new RstDataExceptionBase(RstErrors.DiskNotFree, "disk not free")));
            var otherError = await Assert.ThrowsAnyAsync<HsaExceptionBase>(() => invoker.InvokeAction(() => throw new InvalidOperationException()));

            Assert.Equal(RstErrors.DiskNotFree, (uint)serviceError.ErrorCode);
            Assert.Equal(ErrorCode.Unexpected, otherError.ErrorCode);
            Assert.IsType<InvalidOperationException>(otherError.InnerException);
            Assert.False(storage.Resolve<IVolumeActions>().IsBusy);
        }
    }
}
