namespace RstInterfaces.Components
{
    /// <summary>
    /// The progress of a volume's operation, read fresh from the service.
    /// </summary>
    public interface IVolumeVolatileModel
    {
        uint Id { get; }
        /// <summary>
        /// Nullable: check HasValue before using the value.
        /// </summary>
        uint? Progress { get; }
        uint ArrayId { get; }
    }
}
