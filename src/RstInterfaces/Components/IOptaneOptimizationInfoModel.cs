namespace RstInterfaces.Components
{
    /// <summary>
    /// The Optane optimization times, read fresh from the service.
    /// </summary>
    public interface IOptaneOptimizationInfoModel
    {
        /// <summary>
        /// These are plain long values; their unit and epoch come from the service.
        /// </summary>
        long LastOptimizationStart { get; }
        long LastOptimizationEnd { get; }
        long OptimizationStart { get; }
        bool IsMigrationInProgress { get; }
    }
}
