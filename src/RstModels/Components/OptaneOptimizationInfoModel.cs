/*
 * Read-only snapshot of Optane optimization times and the migration flag, filled once by AutoMap
 * in the constructor. With no Update method, fresh values require a new instance.
 */
using NLog;
using RST.Types;
using RstInterfaces.Components;
using RstUtils;
using RstInterfaces.Utils;

namespace RstModels.Components
{
    public class OptaneOptimizationInfoModel : IOptaneOptimizationInfoModel
    {
        public OptaneOptimizationInfoModel(IOptaneOptimizationInfo optaneOptimizationInfo, ILogger logger)
        {
            AutoMap.MapProperties<IOptaneOptimizationInfo, IOptaneOptimizationInfoModel>(optaneOptimizationInfo, this, logger);
        }

        [MapAttribute]
        public long LastOptimizationStart { get; private set; }

        [MapAttribute]
        public long LastOptimizationEnd { get; private set; }

        [MapAttribute]
        public long OptimizationStart { get; private set; }

        [MapAttribute]
        public bool IsMigrationInProgress { get; private set; }

    }
}
