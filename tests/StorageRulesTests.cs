/*
 * Checks the rules that the RAID creation and verifier models enforce, each test over its own
 * TestStorage loaded from the shipped layout or an edited copy. Configure drives the creation
 * flow. The RAID model's data feeds a selection model, the chosen level is set, and the result of
 * UpdateConfig feeds a configuration model, whose first available disks are then selected. Tests
 * that need more free disks delete three volumes first and wait for the cache to show it.
 * Migration and compatibility rules are read through keyed verifiers resolved from the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using RST.Data.SessionData;
using RST.Service;
using RST.Types;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.RAID;
using RstInterfaces.Verifiers;
using RstUtils.Verifiers;
using Xunit;

namespace RstModels.Tests
{
    public class StorageRulesTests
    {
        /// <summary>
        /// Unit of the expected volume sizes: MaxVolumeSize is asserted as this value times the
        /// number of disks whose space each RAID level keeps for data.
        /// </summary>
        private const ulong OneTB = 1000204886016;

        /// <summary>
        /// The last column is how many disks' worth of space the volume may use: RAID0 keeps all 3,
        /// RAID1 one of 2, RAID5 two of 3 with one for parity, and RAID10 two of 4 as mirrored
        /// pairs.
        /// </summary>
        [Theory]
        [InlineData(RaidLevelEnum.RAIDLEVEL0, 3, 3)]
        [InlineData(RaidLevelEnum.RAIDLEVEL1, 2, 1)]
        [InlineData(RaidLevelEnum.RAIDLEVEL5, 3, 2)]
        [InlineData(RaidLevelEnum.RAIDLEVEL10, 4, 2)]
        public async Task MaxVolumeSizeFollowsTheRaidLevel(RaidLevelEnum level, int disks, int diskSizes)
        {
            using var storage = new TestStorage();
            // Only the four-disk RAID10 case frees volumes first; the smaller cases select from
            // the disks that are free in the layout as loaded.
            if (disks > 3)
            {
                await FreeSevenDisks(storage);
            }

            var configuration = Configure(storage, level, disks);

            Assert.Equal(OneTB * (ulong)diskSizes, configuration.MaxVolumeSize);
            // A new configuration starts with its volume size at the maximum.
            Assert.Equal(configuration.MaxVolumeSize, configuration.VolumeSize);
        }

        [Fact]
        public void StripSizeIsChosenForRaid0ButNotForRaid1()
        {
            using var storage = new TestStorage();
            // Configure only builds models and creates nothing, so both configurations choose from
            // the same available disks.
            var raid0 = Configure(storage, RaidLevelEnum.RAIDLEVEL0, 2);
            var raid1 = Configure(storage, RaidLevelEnum.RAIDLEVEL1, 2);

            raid0.SetStripSize(StripSizeEnum.STRIPSIZE_16KB);

            Assert.Equal(StripSizeEnum.STRIPSIZE_16KB, raid0.SelectedStripSize);
            Assert.False(raid1.IsStripSizeSupported);
            // ThrowsAny accepts any exception derived from HsaExceptionBase, not only that exact
            // type.
            Assert.ThrowsAny<HsaExceptionBase>(() => raid1.SetStripSize(StripSizeEnum.STRIPSIZE_16KB));
        }

        /// <summary>
        /// With 3 disks, parity initialization is optional and left unchecked; with 5, it can no
        /// longer be switched and is checked.
        /// </summary>
        [Theory]
        [InlineData(3, true)]
        [InlineData(5, false)]
        public async Task Raid5WithFiveDisksForcesParityInitialization(int disks, bool optional)
        {
            using var storage = new TestStorage();
            if (disks > 3)
            {
                await FreeSevenDisks(storage);
            }

            var configuration = Configure(storage, RaidLevelEnum.RAIDLEVEL5, disks);

            Assert.Equal(optional, configuration.IsInitializationParityEnable);
            Assert.Equal(!optional, configuration.IsInitializationParityChecked);
        }

        [Fact]
        public void APreservedDiskForbidsParityInitialization()
        {
            // The pattern runs from "id": 7 to the first "hasPartition": false in the same object,
            // because [^}]* cannot cross a closing brace. A count of 1 edits only the first match,
            // so disk 7 gains a partition and becomes the sole preservable disk.
            var layout = TestStorage.LayoutWith(text => new Regex("(\"id\": 7,[^}]*\"hasPartition\": )false").Replace(text, "${1}true", 1));
            using var storage = new TestStorage(layout);
            var configuration = Configure(storage, RaidLevelEnum.RAIDLEVEL1, 2);
            Assert.True(configuration.CanInitializeParity());
            Assert.Equal(new uint[] { 7 }, configuration.PreservableDisks.Select(x => x.Id));

            configuration.SetPreservedDisk(storage.Disk(7));
            // Initialization is requested after preserving the disk, and the asserts show that the
            // preserved disk wins: parity initialization is refused and left unchecked.
            configuration.SetVolumeInitialization(true);

            Assert.False(configuration.CanInitializeParity());
            Assert.False(configuration.IsInitializationParityChecked);
        }

        [Fact]
        public void VolumeSizeIsRefusedWhileSizeChangeIsDisabled()
        {
            using var storage = new TestStorage();
            // One disk is too few for RAID1, so size change stays disabled and SetVolumeSize
            // throws until disk 8 joins the selection.
            var configuration = Configure(storage, RaidLevelEnum.RAIDLEVEL1, 1);

            Assert.False(configuration.IsVolumeSizeChangeEnable);
            Assert.ThrowsAny<HsaExceptionBase>(() => configuration.SetVolumeSize(OneTB / 2));
            configuration.SelectDisk(storage.Disk(8));
            configuration.SetVolumeSize(OneTB / 2);
            Assert.Equal(OneTB / 2, configuration.VolumeSize);
        }

        /// <summary>
        /// takenDisks disks from id 7 upward go into a new RAID0 volume. With 0, Data can migrate
        /// to RAID5 and RAID10; with 2 (disks 7 and 8), only to RAID5; with 3 (disks 7 to 9), to
        /// neither.
        /// </summary>
        [Theory]
        [InlineData(0, true, true)]
        [InlineData(2, true, false)]
        [InlineData(3, false, false)]
        public async Task RaidMigrationNeedsEnoughFreeDisks(int takenDisks, bool toRaid5, bool toRaid10)
        {
            using var storage = new TestStorage();
            if (takenDisks > 0)
            {
                var taken = Enumerable.Range(7, takenDisks).Select(x => (uint)x).ToList();
                storage.Service.VolumeCreateFromDisks("Taken", 0, taken, 0, RaidLevelEnum.RAIDLEVEL0, StripSizeEnum.STRIPSIZE_64KB);
                // The volume is created through the service directly and shows in the cache only
                // later, so the test waits before validating.
                Assert.True(await TestStorage.Eventually(() => storage.Cache.VolumeModels.Any(x => x.Name == "Taken")));
            }
            var verifier = storage.Container.ResolveKeyed<IVerifier<(IVolumeModel, RaidLevelEnum)>>(VerifiersEnum.RaidLevelMigrationVerifier);

            Assert.Equal(toRaid5, verifier.Validate((storage.Volume("Data"), RaidLevelEnum.RAIDLEVEL5)));
            Assert.Equal(toRaid10, verifier.Validate((storage.Volume("Data"), RaidLevelEnum.RAIDLEVEL10)));
        }

        /// <summary>
        /// The first two rows expect the disk to be compatible and the last four expect a refusal;
        /// the reasons come from the verifier's own rules.
        /// </summary>
        [Theory]
        [InlineData(9u, new uint[] { 7, 8 }, true)]
        [InlineData(1u, new uint[] { 7 }, true)]
        [InlineData(1u, new uint[] { 12 }, false)]
        [InlineData(1u, new uint[] { 2 }, false)]
        [InlineData(12u, new uint[] { 1 }, false)]
        [InlineData(13u, new uint[] { 7 }, false)]
        public void DiskCompatibilityWithADiskSet(uint disk, uint[] set, bool compatible)
        {
            using var storage = new TestStorage();
            var verifier = storage.Container.ResolveKeyed<IVerifier<(IDiskModel, IEnumerable<IDiskModel>)>>(VerifiersEnum.DiskCompatibilityWithDisksSetVerifier);

            // Each set id is turned into a disk model with storage.Disk, which throws if the cache
            // has no disk with that id.
            Assert.Equal(compatible, verifier.Validate((storage.Disk(disk), set.Select(storage.Disk).ToList())));
        }

        [Fact]
        public async Task ARefreshAskedWhileOneRunsEndsWithTheNewerState()
        {
            var slowSnapshot = false;
            // Assigned after the container is built; the factory below runs only on resolution, by
            // which time this is set.
            RstService service = null;
            // Every resolution of IRstData now goes through this factory. It reads the service's
            // data and, when slowSnapshot is set, holds that already-read snapshot for a second.
            // The flag is cleared first, so only one read is slow. ExternallyOwned keeps Autofac
            // from disposing the returned data.
            using var storage = new TestStorage(register: builder => builder.Register(c =>
            {
                var data = service.GetData();
                if (slowSnapshot)
                {
                    slowSnapshot = false;
                    Thread.Sleep(1000);
                }
                return data;
            }).As<IRstData>().ExternallyOwned());
            service = storage.Service;
            var cache = storage.Cache;

            // The slow refresh reads its snapshot before disk 7 is marked spare at about 200 ms,
            // so its result is stale. Disk 7 must still show Spare afterwards, so the newer state
            // has to replace that snapshot.
            slowSnapshot = true;
            var slowRefresh = cache.TryRefreshData();
            await Task.Delay(200);
            storage.Service.MarkAsSpare(7);

            Assert.True(await slowRefresh);
            // Gives the newer refresh time to finish after the slow one returns.
            await Task.Delay(500);
            Assert.Equal(DiskUsageEnum.Spare, storage.Disk(7).Usage);
            // No exception from the overlapping refreshes may reach the handler.
            Assert.Empty(storage.Errors.Handled);
        }

        private static IRAIDConfigurationModel Configure(TestStorage storage, RaidLevelEnum level, int disks)
        {
            // Each Func resolution is an Autofac delegate factory that builds a model from the
            // given RAID data model: first the selection model from the RAID model's data, then
            // the configuration model from UpdateConfig's output.
            var selection = storage.Resolve<Func<IRAIDDataModel, IRAIDSelectionModel>>()(storage.Resolve<IRAIDModel>().GetRAIDDataModel());
            selection.SelectedRaidLevel = level;
            var configuration = storage.Resolve<Func<IRAIDDataModel, IRAIDConfigurationModel>>()(selection.UpdateConfig());
            // ToList fixes the first disks before any is selected, since selecting may change
            // AvailableDisks. If fewer disks are available, fewer are selected without error.
            foreach (var disk in configuration.AvailableDisks.Take(disks).ToList())
            {
                configuration.SelectDisk(disk);
            }
            return configuration;
        }

        /// <summary>Deletes Data, Mirror and Span, so that disks 3 to 9 are free.</summary>
        private static async Task FreeSevenDisks(TestStorage storage)
        {
            // Deletes volume ids 2, 3 and 4. Deletion reaches the cache asynchronously, so the
            // test waits for a single remaining volume and fails if that never happens.
            foreach (var volume in new uint[] { 2, 3, 4 })
            {
                storage.Service.VolumeDelete(volume);
            }
            Assert.True(await TestStorage.Eventually(() => storage.Cache.VolumeModels.Count() == 1));
        }
    }
}
