/*
 * Covers per-disk rules and actions: the name verifier, the verifiers that decide whether a disk
 * may be marked as spare or available or have its metadata cleared, and the disk actions that
 * change a disk through the service. Verifiers are resolved from the container by their enum key
 * and actions through IDiskActions. After each action the test fetches the disk from storage again
 * to see its new state.
 */
using System.Threading.Tasks;
using Autofac;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstInterfaces.Optane.Models;
using RstInterfaces.Utils;
using RstInterfaces.Verifiers;
using RstModels.Verifiers;
using RstUtils.Verifiers;
using Xunit;

namespace RstModels.Tests
{
    public class DiskTests
    {
        [Theory]
        [InlineData("FifteenCharName", "")]
        [InlineData("", ResourceKeys.InvalidNameEmptyError)]
        [InlineData(@"my\volume", ResourceKeys.InvalidNameBackslashError)]
        [InlineData("SixteenCharsName", ResourceKeys.InvalidNameTooLonError)]
        [InlineData("Data", ResourceKeys.InvalidNameRepeatError)]
        public void NameVerifierRefusesABadNameWithTheFetchedMessage(string name, string messageKey)
        {
            using var storage = new TestStorage();
            var verifier = storage.Container.ResolveKeyed<IVerifier<string>>(VerifiersEnum.NameVerifier);

            // An empty key means the name must pass, and the trimmed error message is expected to
            // equal the resource key itself.
            Assert.Equal(messageKey == "", verifier.Validate(name));
            Assert.Equal(messageKey != "", verifier.HasError);
            Assert.Equal(messageKey, verifier.ErrorMessage.Trim());
        }

        [Fact]
        public void NameVerifierWithoutAFetcherStillRefusesABadName()
        {
            // Built directly rather than through the container, so it has no message fetcher;
            // validation still fails and the error flag is still set.
            var verifier = new NameVerifier();

            Assert.False(verifier.Validate(@"my\volume"));
            Assert.True(verifier.HasError);
        }

        [Fact]
        public async Task DiskIsMarkedAsSpareAndAvailableAgain()
        {
            using var storage = new TestStorage();
            var actions = storage.Resolve<IDiskActions>();
            var spareVerifier = storage.Container.ResolveKeyed<IVerifier<IDiskModel>>(VerifiersEnum.MarkAsSpareVerifier);
            var availableVerifier = storage.Container.ResolveKeyed<IVerifier<IDiskModel>>(VerifiersEnum.MarkAsAvailableVerifier);

            // Disk 10, which carries a failure prediction, and disk 12 are both refused, while
            // free disk 7 may become a spare; a disk that is not yet a spare cannot be marked
            // available.
            Assert.False(spareVerifier.Validate(storage.Disk(10)));
            Assert.False(spareVerifier.Validate(storage.Disk(12)));
            Assert.True(spareVerifier.Validate(storage.Disk(7)));
            Assert.False(availableVerifier.Validate(storage.Disk(7)));

            Assert.True(await actions.MarkAsSpare.InvokeAsyc(storage.Disk(7)));
            Assert.Equal(DiskUsageEnum.Spare, storage.Disk(7).Usage);
            // After the change the two verifiers swap their answers.
            Assert.False(spareVerifier.Validate(storage.Disk(7)));
            Assert.True(availableVerifier.Validate(storage.Disk(7)));

            Assert.True(await actions.MarkAsAvailable.InvokeAsyc(storage.Disk(7)));
            Assert.Equal(DiskUsageEnum.Available, storage.Disk(7).Usage);

            // A second request through the same action waits on its event again.
            Assert.True(await actions.MarkAsSpare.InvokeAsyc(storage.Disk(7)));
        }

        [Fact]
        public async Task ClearMetadataFreesTheDiskWithStaleMetadata()
        {
            using var storage = new TestStorage();
            var verifier = storage.Container.ResolveKeyed<IVerifier<IDiskModel>>(VerifiersEnum.MetadataVerifier);

            // Disk 7 has nothing to clear, while disk 11 does.
            Assert.False(verifier.Validate(storage.Disk(7)));
            Assert.True(verifier.Validate(storage.Disk(11)));

            Assert.True(await storage.Resolve<IDiskActions>().ClearMetadata.InvokeAsyc(storage.Disk(11)));
            // The usage is checked through Eventually rather than read straight after the action;
            // once its metadata is gone, disk 11 shows as a data disk and the verifier refuses it.
            Assert.True(await TestStorage.Eventually(() => storage.Disk(11).Usage == DiskUsageEnum.Data));
            Assert.False(verifier.Validate(storage.Disk(11)));
        }

        [Fact]
        public async Task SuppressSmartResetsTheFailurePrediction()
        {
            using var storage = new TestStorage();
            Assert.Equal(DiskStateEnum.SmartPredFail, storage.Disk(10).State);

            Assert.True(await storage.Resolve<IDiskActions>().SuppressSmart.InvokeAsyc(storage.Disk(10)));
            Assert.Equal(DiskStateEnum.Normal, storage.Disk(10).State);
        }

        [Fact]
        public async Task SafeDeviceRemovalTakesTheDiskOutOfRaidMode()
        {
            using var storage = new TestStorage();
            Assert.True(storage.Disk(13).HDRaidSubClassCodeInRaid);

            Assert.True(await storage.Resolve<IDiskActions>().SafeDeviceRemoval.InvokeAsyc(storage.Disk(13)));
            Assert.False(storage.Disk(13).HDRaidSubClassCodeInRaid);
            // Only the targeted disk leaves RAID mode; disk 14 stays in.
            Assert.True(storage.Disk(14).HDRaidSubClassCodeInRaid);
        }

        [Fact]
        public async Task RebootClearsThePendingRestart()
        {
            using var storage = new TestStorage();
            // Enabling acceleration on the service with disks 14 and 13 leaves a restart pending,
            // which the reboot action has to clear.
            storage.Service.EnableOptane(14, 13);
            var optane = storage.Resolve<IOptaneModel>();
            Assert.True(optane.OptaneStatus.IsRestartRequired);

            Assert.True(await storage.Resolve<IDiskActions>().Reboot.InvokeAsync());
            // The model is refreshed before the check so that it reads the state after the reboot
            // from the service.
            await optane.RefreshModel();
            Assert.False(optane.OptaneStatus.IsRestartRequired);
        }
    }
}
