/*
 * Pins and unpins applications, files and folders through the pinning models, and checks the
 * verifier and cache statistics that depend on pinning. Pinned items come from a factory resolved
 * from the container. Each test instance gets its own temporary folder for the files it creates,
 * and Dispose deletes it recursively.
 */
using System;
using System.IO;
using System.Linq;
using Autofac;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Pinning;
using RstInterfaces.Verifiers;
using RstUtils.Verifiers;
using Xunit;

namespace RstModels.Tests
{
    public sealed class PinningTests : IDisposable
    {
        /// <summary>
        /// A Guid in N format gives each instance a folder name of its own, so tests do not share
        /// files.
        /// </summary>
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), $"pin-{Guid.NewGuid():N}")).FullName;

        [Fact]
        public void ApplicationIsPinnedListedAndUnpinned()
        {
            using var storage = new TestStorage();
            var model = storage.Resolve<IPinningAppModel>();
            // The runtime's own assembly file serves as the path of an existing application.
            var path = typeof(object).Assembly.Location;

            Assert.True(model.TryPinApplication(Item(storage, "Runtime", path, PinnedItemType.Application)));
            Assert.True(model.TryGetPinnedApplication(out var pinned));
            var app = Assert.Single(pinned);
            Assert.Equal(("Runtime", path, PinnedItemType.Application), (app.Name, app.FilePath, app.ItemType));

            Assert.True(model.TryUnpinApplication(app));
            Assert.True(model.TryGetPinnedApplication(out pinned));
            Assert.Empty(pinned);
        }

        [Fact]
        public void FilesAndFoldersArePinnedListedAndUnpinned()
        {
            using var storage = new TestStorage();
            var model = storage.Resolve<IPinningFilesAndFoldersModel>();
            var file = Path.Combine(_folder, "notes.txt");
            File.WriteAllText(file, "notes");

            Assert.True(model.TryPinItems(new[]
            {
                Item(storage, "notes.txt", file, PinnedItemType.File),
                Item(storage, Path.GetFileName(_folder), _folder, PinnedItemType.Directory),
            }));
            Assert.True(model.TryGetPinnedFilesAndFolders(out var pinned));
            // Listing keeps the order in which items were pinned and gives each item a
            // one-character thumbnail from a fixed code point, one for the file and a different
            // one for the folder.
            Assert.Equal(new[] { ("notes.txt", file, char.ConvertFromUtf32(0xE97C)), (Path.GetFileName(_folder), _folder, char.ConvertFromUtf32(0xE931)) },
                pinned.Select(x => (x.Name, x.ShortFilePath, x.Thumbnail)));

            Assert.True(model.TryUnpin(pinned));
            Assert.True(model.TryGetPinnedFilesAndFolders(out pinned));
            Assert.Empty(pinned);
            Assert.False(model.HasError);

            // Pinning a file that does not exist fails and sets HasError. It hands exactly one
            // HsaExceptionBase to the error handler, and the handler's message for that error code
            // becomes the model's ErrorMessage.
            Assert.False(model.TryPinItems(new[] { Item(storage, "missing.txt", Path.Combine(_folder, "missing.txt"), PinnedItemType.File) }));
            Assert.True(model.HasError);
            var error = Assert.IsAssignableFrom<HsaExceptionBase>(Assert.Single(storage.Errors.Handled));
            Assert.Equal(storage.Errors.GetErrorMessage(error.ErrorCode), model.ErrorMessage);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PinningAvailabilityIsVerified(bool isAvailable)
        {
            using var storage = new TestStorage(isPinningAvailable: isAvailable);
            var verifier = storage.Container.ResolveKeyed<IVerifier>(VerifiersEnum.PinningAvaliableVerifier);

            // This verifier takes no argument. The availability set on the storage decides its
            // result, its error flag and whether it has a message, and the statistics are visible
            // only when pinning is available.
            Assert.Equal(isAvailable, verifier.Validate());
            Assert.Equal(!isAvailable, verifier.HasError);
            Assert.Equal(isAvailable, string.IsNullOrEmpty(verifier.ErrorMessage));
            Assert.Equal(isAvailable, storage.Resolve<ICacheDataStatisticsModel>().IsStatisticsVisible);
        }

        [Fact]
        public void CacheStatisticsSplitTheCacheBetweenWhatIsPinned()
        {
            using var storage = new TestStorage();
            var file = Path.Combine(_folder, "video.bin");
            using (var stream = File.Create(file))
            {
                // SetLength gives the file exactly 3 MiB without writing any data, which the
                // statistics count as 3 MB hard-pinned.
                stream.SetLength(3 * 1024 * 1024);
            }
            var app = typeof(object).Assembly.Location;
            // The application size is rounded up to whole MiB, so a file of 4.2 MiB counts as 5.
            var appMB = (ulong)Math.Ceiling(new FileInfo(app).Length / (1024.0 * 1024));
            Assert.True(storage.Resolve<IPinningFilesAndFoldersModel>().TryPinItems(new[] { Item(storage, "video.bin", file, PinnedItemType.File) }));
            Assert.True(storage.Resolve<IPinningAppModel>().TryPinApplication(Item(storage, "Runtime", app, PinnedItemType.Application)));

            var statistics = storage.Resolve<ICacheDataStatisticsModel>();

            Assert.True(statistics.IsStatisticsVisible);
            Assert.Equal((3UL, appMB, 0UL, 0UL), (statistics.HardPinnedMB, statistics.UserPinnedAppsAndSdkMB, statistics.SystemFileMB, statistics.AutoNgsaMB));
            // The unallocated figure is the file cache size minus the 3 MB file and the
            // application's rounded size.
            Assert.Equal(statistics.FileCacheSize - 3 - appMB, statistics.UnallocatedMB);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Builds a pinned item through the container's factory, which takes the name and path as a
        /// pair plus the item type.
        /// </summary>
        private static IPinnedItem Item(TestStorage storage, string name, string path, PinnedItemType type) =>
            storage.Resolve<Func<(string, string), PinnedItemType, IPinnedItem>>()((name, path), type);
    }
}
