namespace RstInterfaces.About
{
    /// <summary>
    /// The name, version and copyright of a component.
    /// </summary>
    public interface ICopyrightNotice
    {
        /// <summary>
        /// Read-only: nothing on this interface changes the notice after it is created.
        /// </summary>
        string ComponentName { get; }
        string Version { get; }
        string LegalCopyright { get; }
        string FullName { get; }
        string Licence { get; }
        string ResourceKey { get; }
    }
}
