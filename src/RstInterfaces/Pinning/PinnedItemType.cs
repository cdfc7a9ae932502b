/*
 * The kinds of pinned entry; File is 0, so it is the default value.
 */
namespace RstInterfaces.Pinning
{
    public enum PinnedItemType
    {
        File,
        Directory,
        Application,
    }
}
