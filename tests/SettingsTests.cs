/*
 * Switches settings through the settings and performance models and checks that each model reports
 * the change back.
 */
using System.Threading.Tasks;
using RstInterfaces.Performance;
using RstInterfaces.Settings;
using Xunit;

namespace RstModels.Tests
{
    public class SettingsTests
    {
        [Fact]
        public async Task RebuildOnHotPlugIsSwitchedOn()
        {
            using var storage = new TestStorage();
            // The settings model is disposable, and it is released at the end of each test.
            using var settings = storage.Resolve<ISettingsModel>();
            Assert.False(settings.IsAutomaticRebuildOnHotPlugEnabled);

            Assert.True(await settings.SetAutomaticRebuildOnHotPlugStatus(true));
            Assert.True(settings.IsAutomaticRebuildOnHotPlugEnabled);
        }

        [Fact]
        public async Task NotificationStatusFollowsTheToastAndOpensItsSettings()
        {
            using var storage = new TestStorage();
            using var settings = storage.Resolve<ISettingsModel>();
            // RunContinuationsAsynchronously keeps the code awaiting this source from running
            // inline on the thread that raises the event.
            var updated = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            settings.SettingsStatusUpdated += (_, _) => updated.TrySetResult(true);
            Assert.True(settings.IsNotificationStatusEnabled);

            // Turning the toast off on the test storage has to reach the model as a
            // SettingsStatusUpdated event.
            storage.Toast.Enabled = false;
            Assert.True(await TestStorage.Eventually(() => updated.Task.IsCompleted));
            Assert.False(settings.IsNotificationStatusEnabled);

            settings.OpenNotificationsSettings();
            Assert.Equal(1, storage.SettingsOpener.Opened);
        }

        [Fact]
        public async Task LinkPowerManagementIsSwitchedOn()
        {
            using var storage = new TestStorage();
            var performance = storage.Resolve<IPerformanceModel>();
            Assert.False(performance.IsLPMOn);

            Assert.True(await performance.SetLPMStatus(true));
            Assert.True(performance.IsLPMOn);
            // A second model resolved from the container also reads LPM as on, so the setting is
            // not held only by the first instance.
            Assert.True(storage.Resolve<IPerformanceModel>().IsLPMOn);
        }
    }
}
