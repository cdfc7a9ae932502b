namespace RstInterfaces.Components
{
    /// <summary>
    /// The progress of an Optane migration, read fresh from the service.
    /// </summary>
    public interface IVolatileOptaneMigrationModel
    {
        /// <summary>
        /// ModelsCache passes the volatile set through without its data lock.
        /// </summary>
        uint ControllerScsiHost { get; }
        uint InitialMigrationProgress { get; }
        uint InitialBlockMigrationProgress { get; }
        uint InitialBootOptimizationProgress { get; }
    }
}
