using System.Collections.Generic;
using RstInterfaces.Components;

namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// The models of what changes while an operation runs, read fresh at each call.
    /// </summary>
    public interface IVolatileModelsSet
    {
        IEnumerable<IVolatileOptaneMigrationModel> VolatileOptaneMigrationModels { get; }
        IEnumerable<IVolumeVolatileModel> VolumeVolatileModels { get; }
        IEnumerable<IOptaneOptimizationInfoModel> VolatileOptaneOptimizationModels { get; }
    }
}
