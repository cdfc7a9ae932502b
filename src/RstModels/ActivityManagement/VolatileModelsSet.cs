/*
 * Builds model lists from a new IRstData snapshot on every property read, so each read returns a
 * separate list and repeated reads can differ. Each model is resolved from the Autofac scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using RST.Data.SessionData;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;

namespace RstModels.ActivityManagement
{
    /// <summary>
    /// The volatile models, read fresh from the RST data at each call.
    /// </summary>
    public class VolatileModelsSet : IVolatileModelsSet
    {
        private Func<IRstData> _rstDataFactory;
        private ILifetimeScope _scope;

        public VolatileModelsSet(Func<IRstData> rstDataFactory, ILifetimeScope scope)
        {
            _rstDataFactory = rstDataFactory;
            _scope = scope;
        }

        public IEnumerable<IVolatileOptaneMigrationModel> VolatileOptaneMigrationModels =>
            Resolve<IVolatileOptaneMigrationProgress, IVolatileOptaneMigrationModel>(data => data.OptaneMigrationProgressList);

        public IEnumerable<IVolumeVolatileModel> VolumeVolatileModels =>
            Resolve<IVolumeVolatile, IVolumeVolatileModel>(data => data.VolumeVolatileList);

        public IEnumerable<IOptaneOptimizationInfoModel> VolatileOptaneOptimizationModels =>
            Resolve<IOptaneOptimizationInfo, IOptaneOptimizationInfoModel>(data => data.OptaneOptimizationInfoList);

        /// <summary>
        /// Creates and disposes one IRstData per call, and each data item is passed to the resolved
        /// TModel as a typed parameter keyed by TData. ToList forces all resolving before the using
        /// block disposes the data; a deferred query would read the data after disposal.
        /// </summary>
        private IEnumerable<TModel> Resolve<TData, TModel>(Func<IRstData, IEnumerable<TData>> dataList)
        {
            using (IRstData rstData = _rstDataFactory())
            {
                return dataList(rstData)
                    .Select(x => _scope.Resolve<TModel>(new TypedParameter(typeof(TData), x)))
                    .ToList();
            }
        }
    }
}
