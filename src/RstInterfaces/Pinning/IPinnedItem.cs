/*
 * One pinned entry: name, full and short path, a data location from the pinning library, a
 * thumbnail and its colour, and its PinnedItemType. Most members are settable.
 */
using Intel.Optane.Pinning;

namespace RstInterfaces.Pinning
{
    /// <summary>
    /// A pinned file, folder or application.
    /// </summary>
    public interface IPinnedItem
    {
        string Name { get; set; }
        string FilePath { get; set; }
        string ShortFilePath { get; }
        PinDataLocation Location { get; set; }
        string Thumbnail { get; }
        string ThumbnailColor { get; }
        PinnedItemType ItemType { get; set; }
    }
}
