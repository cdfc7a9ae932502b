/*
 * Walks through the RAID creation wizard. The RAID model yields a data model, and each step's
 * model is built by a resolved factory from the data model returned by the step before, from
 * selection through configuration to confirmation. The tests cover a full RAID 1 creation and the
 * cases where too few disks are chosen, no disk is eligible, or the controller gives no default
 * strip size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RST.Types;
using RstInterfaces.Manage;
using RstInterfaces.RAID;
using RstInterfaces.Verifiers;
using RstUtils.Verifiers;
using Xunit;

namespace RstModels.Tests
{
    public class RaidCreationTests
    {
        [Fact]
        public async Task WizardCreatesAnInitializedWriteBackRaid1Volume()
        {
            using var storage = new TestStorage();
            var raid = storage.Resolve<IRAIDModel>();
            Assert.True(raid.IsRAIDSupported());
            var selection = storage.Resolve<Func<IRAIDDataModel, IRAIDSelectionModel>>()(raid.GetRAIDDataModel());
            Assert.Equal("volume_0004", selection.VolumeName);
            Assert.Equal(DiskTypeEnum.SATA, selection.BusType);
            selection.SelectedRaidLevel = RaidLevelEnum.RAIDLEVEL1;
            // UpdateConfig turns the chosen level into the data model that the configuration step
            // works on.
            var configuration = storage.Resolve<Func<IRAIDDataModel, IRAIDConfigurationModel>>()(selection.UpdateConfig());
            Assert.Equal(new uint[] { 7, 8, 9 }, configuration.AvailableDisks.Select(x => x.Id));
            configuration.SelectDisk(storage.Disk(7));
            configuration.SelectDisk(storage.Disk(8));
            configuration.SetVolumeInitialization(true);
            configuration.SetWriteBackCache(true);
            // GetConfig hands the selected disks and options on to the confirmation step.
            var confirmation = storage.Resolve<Func<IRAIDDataModel, IRAIDConfirmationModel>>()(configuration.GetConfig());
            Assert.True(confirmation.CanCreateVolume());

            var (created, volume) = await confirmation.CreateVolume();

            Assert.True(created);
            Assert.Equal(RaidLevelEnum.RAIDLEVEL1, volume.RaidLevel);
            // The new volume forms an array named after it that holds disks 7 and 8, and both
            // disks leave the free disk list.
            Assert.Equal(new uint[] { 7, 8 }, storage.ArrayOf("volume_0004").Disks.Select(x => x.Id));
            Assert.DoesNotContain(storage.Resolve<IManageModel>().DiskModels, x => x.Id == 7 || x.Id == 8);
            // Parity initialization and write-back caching are separate calls made after creation,
            // and each returns a success flag with the updated volume. Initialization finishes
            // later, so IsInitialized is checked through Eventually.
            var (initialized, initializing) = await confirmation.InitializeParity();
            Assert.True(initialized);
            Assert.Equal(VolumeStateEnum.Initializing, initializing.State);
            var (cached, cachedVolume) = await confirmation.SetWriteBackCache();
            Assert.True(cached);
            Assert.Equal(VolumeCachePolicyEnum.WriteBack, cachedVolume.CachePolicy);
            Assert.True(await TestStorage.Eventually(() => storage.Volume("volume_0004").IsInitialized));
        }

        [Fact]
        public void TooFewDisksAreRefused()
        {
            using var storage = new TestStorage();
            var selection = storage.Resolve<Func<IRAIDDataModel, IRAIDSelectionModel>>()(storage.Resolve<IRAIDModel>().GetRAIDDataModel());
            selection.SelectedRaidLevel = RaidLevelEnum.RAIDLEVEL1;
            var data = selection.UpdateConfig();
            var configuration = storage.Resolve<Func<IRAIDDataModel, IRAIDConfigurationModel>>()(data);

            configuration.SelectDisk(storage.Disk(7));

            // RAID 1 needs more than the single disk chosen, so the configuration, the data
            // verifier and the confirmation step all refuse it.
            Assert.True(configuration.IsNotEnoughDisks);
            Assert.False(configuration.CanGetConfig());
            Assert.False(storage.Resolve<IVerifier<IRAIDDataModel>>().Validate(data));
            Assert.False(storage.Resolve<Func<IRAIDDataModel, IRAIDConfirmationModel>>()(data).CanCreateVolume());
        }

        [Fact]
        public async Task NoRaidLevelIsSelectedWhenNoDiskIsEligible()
        {
            using var storage = new TestStorage();
            // Disks 7, 8 and 9, the ones the wizard offers in this layout, are put into a volume
            // directly through the service, and the test waits until the cache lists that volume.
            storage.Service.VolumeCreateFromDisks("Taken", 0, new List<uint> { 7, 8, 9 }, 0, RaidLevelEnum.RAIDLEVEL0, StripSizeEnum.STRIPSIZE_64KB);
            Assert.True(await TestStorage.Eventually(() => storage.Cache.VolumeModels.Any(x => x.Name == "Taken")));

            var selection = storage.Resolve<Func<IRAIDDataModel, IRAIDSelectionModel>>()(storage.Resolve<IRAIDModel>().GetRAIDDataModel());

            // With no eligible disk, no level is preselected and UpdateConfig refuses to build a
            // configuration.
            Assert.Null(selection.SelectedRaidLevel);
            Assert.Throws<InvalidOperationException>(() => selection.UpdateConfig());
        }

        [Fact]
        public void ARaidLevelWithoutStripSizesIsConfiguredWhenTheControllerGivesNoDefault()
        {
            // string.Replace rewrites every occurrence of that strip-size list, so its
            // STRIPSIZE_64KB entry becomes None too.
            var layout = TestStorage.LayoutWith(text => text.Replace("[\"None\", \"None\", \"STRIPSIZE_64KB\", \"None\"", "[\"None\", \"None\", \"None\", \"None\""));
            using var storage = new TestStorage(layout);
            var selection = storage.Resolve<Func<IRAIDDataModel, IRAIDSelectionModel>>()(storage.Resolve<IRAIDModel>().GetRAIDDataModel());
            selection.SelectedRaidLevel = RaidLevelEnum.RAIDLEVEL1;
            var configuration = storage.Resolve<Func<IRAIDDataModel, IRAIDConfigurationModel>>()(selection.UpdateConfig());

            configuration.SelectDisk(storage.Disk(7));
            configuration.SelectDisk(storage.Disk(8));

            Assert.True(configuration.CanGetConfig());
            // Without a default from the controller, the configuration can still be completed,
            // with the strip size left at None.
            Assert.Equal(StripSizeEnum.None, configuration.SelectedStripSize);
        }
    }
}
