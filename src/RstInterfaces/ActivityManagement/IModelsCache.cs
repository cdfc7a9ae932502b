namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// The current models, refreshed when the storage system changes.
    /// </summary>
    public interface IModelsCache : IModelsSet, IVolatileModelsSet, IRefreshAction
    {
    }
}
