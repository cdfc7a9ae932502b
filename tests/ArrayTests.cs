/*
 * Exercises adding disks and volumes to existing arrays of the test layout. The add-disk and
 * add-volume models are built from an array model through factory functions resolved from the
 * container. Each test checks the model's answers before acting, then fetches the array from
 * storage again to see the result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using RST.Types;
using RstInterfaces.Components;
using RstInterfaces.Manage;
using Xunit;

namespace RstModels.Tests
{
    public class ArrayTests
    {
        [Fact]
        public async Task DisksAreAddedToTheSpanArray()
        {
            using var storage = new TestStorage();
            var span = storage.ArrayOf("Span");
            Assert.True(span.CanAddDiskToArray());
            var addDisks = storage.Resolve<Func<IArrayModel, IAddDiskToArrayModel>>()(span);
            // Disks 7, 8 and 9 are offered for the Span array, and disk 13 is then refused as a
            // partner for disk 7.
            Assert.Equal(new uint[] { 7, 8, 9 }, addDisks.GetAvailableDisks().Select(x => x.Id));
            Assert.True(addDisks.CheckDiskValidForSelectedDisks(storage.Disk(8), new[] { storage.Disk(7) }));
            Assert.False(addDisks.CheckDiskValidForSelectedDisks(storage.Disk(13), new[] { storage.Disk(7) }));

            Assert.True(await addDisks.AddDisksToArray(new[] { storage.Disk(7) }));
            // The second disk goes through a freshly fetched array model's own AddDiskToArray, so
            // both routes are covered.
            Assert.True(await storage.ArrayOf("Span").AddDiskToArray(new[] { storage.Disk(8) }));

            // Span held disk 6 alone before; once 7 and 8 join it, they leave the free disk list,
            // which shrinks from 7 to 14 down to 9 to 14.
            Assert.Equal(new uint[] { 6, 7, 8 }, storage.ArrayOf("Span").Disks.Select(x => x.Id));
            Assert.Equal(new uint[] { 9, 10, 11, 12, 13, 14 }, storage.Resolve<IManageModel>().DiskModels.Select(x => x.Id));
        }

        [Fact]
        public async Task AVolumeIsAddedToTheDataArray()
        {
            using var storage = new TestStorage();
            var array = storage.ArrayOf("Data");
            Assert.True(array.CanAddVolumeToArray());
            var addVolume = storage.Resolve<Func<IArrayModel, IAddVolumeToArrayModel>>()(array);
            var name = addVolume.GetVolumeDefaultName();
            Assert.Equal("volume_0000", name);
            // The name of the existing Data volume is refused as a duplicate.
            Assert.False(addVolume.CheckVolumeName("Data").isVerified);
            Assert.Equal(new[] { RaidLevelEnum.RAIDLEVEL0, RaidLevelEnum.RAIDLEVEL1, RaidLevelEnum.Volume }, addVolume.GetSupportedRaidLevels());
            Assert.False(addVolume.CanVolumeBeAdded(RaidLevelEnum.RAIDLEVEL5, name));
            Assert.True(addVolume.CanVolumeBeAdded(RaidLevelEnum.RAIDLEVEL1, name));

            Assert.True(await addVolume.AddVolumeToArray(RaidLevelEnum.RAIDLEVEL1, name));

            Assert.Equal(new[] { "Data", name }, storage.ArrayOf("Data").Volumes.Select(x => x.Name));
            Assert.Equal(RaidLevelEnum.RAIDLEVEL1, storage.Volume(name).RaidLevel);
            // With its second volume in place, the array accepts no further volume.
            Assert.False(storage.ArrayOf("Data").CanAddVolumeToArray());
        }
    }
}
