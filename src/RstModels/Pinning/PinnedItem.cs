/*
 * Wraps a pinned file, directory or application in a display model with a name, a path, a storage
 * location and icon data. Three constructors fill the same properties from a pin file, a pin
 * application or a name/path pair. The display properties are worked out on each read from
 * FilePath and ItemType.
 */
using System.IO;
using System.Linq;
using Intel.Optane.Pinning;
using RstInterfaces.Pinning;
using RstInterfaces.Utils;

namespace RstModels.Pinning 
{
    public class PinnedItem : IPinnedItem
    {
        private IResourceFetcher _resourceFetcher;

        public PinnedItem(PinFile file, IResourceFetcher resourceFetcher)
        {
            _resourceFetcher = resourceFetcher;

            Name = Path.GetFileName(file.Name.Normalize());
            // The type depends only on whether the name has an extension, not on the file system,
            // so a folder whose name contains a dot counts as a file.
            ItemType = Path.HasExtension(file.Name) ? PinnedItemType.File : PinnedItemType.Directory;
            FilePath = Path.GetFullPath(file.Name);
            Location = file.DataLocation;
        }

        public PinnedItem(PinApplication app, IResourceFetcher resourceFetcher)
        {
            _resourceFetcher = resourceFetcher;

            Name = app.DisplayName;
            ItemType = PinnedItemType.Application;
            FilePath = app.ExecutablePath;
        }

        public PinnedItem((string, string) path, PinnedItemType itemType, IResourceFetcher resourceFetcher)
        {
            _resourceFetcher = resourceFetcher;

            Name = path.Item1;
            FilePath = path.Item2;
            // A plain name/path pair carries no storage location, so it is set to None.
            Location = PinDataLocation.None;
            ItemType = itemType;
        }

        public string Name { get; set; }
        public string FilePath { get; set; }

        /// <summary>
        /// Paths of 55 characters or fewer come back unchanged. Longer ones keep the first segment,
        /// then "\..", then as many trailing segments as fit. Those segments are added from the end
        /// backwards, always at index 2, so they stay in order. Example: "C:\...\x\file.txt" first
        /// gives ["C:","\.."] (length 5), then adds "\","file.txt", then "\","x" while the total
        /// stays under 55, which yields "C:\..\x\file.txt". The loop stops at i = 1, so the second
        /// segment is never kept.
        /// </summary>
        public string ShortFilePath
        {
            get
            {
                if (string.IsNullOrEmpty(FilePath) || FilePath.Length <= 55)
                {
                    return FilePath;
                }

                string[] pathParts = FilePath.Split("\\".ToCharArray());
                var shortenPath = new System.Collections.Generic.List<string>();
                shortenPath.Add(pathParts[0]);
                shortenPath.Add("\\..");

                int i = pathParts.Length - 1;
                while (shortenPath.Sum(x => x.Length) + pathParts[i].Length < 55 && i > 1)
                {
                    shortenPath.Insert(2, "\\");
                    shortenPath.Insert(3, pathParts[i]);
                    i--;
                }

                return string.Join(string.Empty, shortenPath);
            }
        }

        public PinDataLocation Location { get; set; }

        /// <summary>
        /// Returns a one-character string from a fixed code point for each type. Unknown types get
        /// the same glyph as File.
        /// </summary>
        public string Thumbnail
        {
            get
            {
                return ItemType switch
                {
                    PinnedItemType.Application => char.ConvertFromUtf32(0xEB0B),
                    PinnedItemType.File => char.ConvertFromUtf32(0xE97C),
                    PinnedItemType.Directory => char.ConvertFromUtf32(0xE931),
                    _ => char.ConvertFromUtf32(0xE97C),
                };
            }
        }

        /// <summary>
        /// Returns a brush resource key name for each type. Unknown types get the same key as File.
        /// </summary>
        public string ThumbnailColor
        {
            get
            {
                return ItemType switch
                {
                    PinnedItemType.Application => "intelOrange1Brush",
                    PinnedItemType.File => "intelLightBlueBrush",
                    PinnedItemType.Directory => "intelYellowBrush",
                    _ => "intelLightBlueBrush",
                };
            }
        }

        public PinnedItemType ItemType { get; set; }
    }
}
