/*
 * Registers the storage data models with Autofac and routes every list of models through one
 * shared cache. Most model types are registered with the default per-dependency lifetime under all
 * the interfaces they implement, some with attribute filtering so that keyed constructor arguments
 * can be chosen. One ModelsCache instance backs both IModelsCache and IRefreshAction, and each
 * IEnumerable registration below reads its list from that cache when it is resolved. Optane disk
 * pair models are instead built on demand from parameters the caller supplies.
 */
namespace RstModels.Autofac
{
    using global::Autofac;
    using global::Autofac.Core;
    using global::Autofac.Features.AttributeFilters;
    using RST.Types;
    using RstInterfaces.ActivityManagement;
    using RstInterfaces.Components;
    using RstModels.ActivityManagement;
    using RstModels.ActivityManagement.Polling;
    using RstModels.Components;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public class DataModelsModule : global::Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // WithAttributeFiltering makes Autofac honour filter attributes such as KeyFilter on
            // constructor parameters, so a keyed registration is picked instead of the default
            // one; without it those attributes would be ignored.
            builder.RegisterType<ArrayModel>().AsImplementedInterfaces().WithAttributeFiltering();
            builder
                .RegisterType<ATAPIDeviceModel>()
                .AsImplementedInterfaces();
            builder
                .RegisterType<CacheDataStatisticsModel>()
                .AsImplementedInterfaces();
            builder
                .RegisterType<ControllerModel>()
                .AsImplementedInterfaces();
            builder
                .RegisterType<DiskModel>()
                .AsImplementedInterfaces()
                .WithAttributeFiltering();
            builder
                .RegisterType<OptaneControllerModel>()
                .AsImplementedInterfaces()
                .WithAttributeFiltering();
            builder
                .RegisterType<OptaneDiskPairModel>()
                .AsImplementedInterfaces();
            builder
                .RegisterType<OptaneOptimizationInfoModel>()
                .AsImplementedInterfaces();
            builder.RegisterType<OptaneStatus>()
                .AsImplementedInterfaces();
            builder.RegisterType<OptaneStatusChangedEventArgs>()
                .AsImplementedInterfaces();
            builder.RegisterType<PortModel>()
                .AsImplementedInterfaces();
            builder.RegisterType<SystemInfoModel>()
                 .AsImplementedInterfaces();
            builder.RegisterType<VolatileOptaneMigrationModel>()
                 .AsImplementedInterfaces();
            // The resolved parameter matches only a constructor parameter typed exactly
            // IPolling<uint> and supplies VolumePolling for it, so VolumePolling must itself be
            // resolvable; parameters of any other type go through normal resolution.
            builder
                .RegisterType<VolumeModel>()
                .WithParameter(new ResolvedParameter(
                    (pi, ctx) => pi.ParameterType == typeof(IPolling<uint>),
                    (pi, ctx) => ctx.Resolve<VolumePolling>()))
                .AsImplementedInterfaces()
                .WithAttributeFiltering();
            builder
                .RegisterType<VolumeVolatileModel>()
                .AsImplementedInterfaces();
            // One shared instance is exposed under exactly two services, so a refresh through
            // IRefreshAction updates the same object that IModelsCache readers use; without
            // SingleInstance each resolve would create a separate cache that a refresh would not
            // reach.
            builder
                .RegisterType<ModelsCache>()
                .As<IModelsCache, IRefreshAction>()
                .SingleInstance();
            builder
                .RegisterType<ModelsSet>()
                .AsImplementedInterfaces();
            builder
                .RegisterType<VolatileModelsSet>()
                .AsImplementedInterfaces();
            // These explicit collection registrations take precedence over Autofac's implicit
            // IEnumerable support, so asking for IEnumerable<IDiskModel> returns the cache's list
            // rather than a new instance of every registered IDiskModel. Being per-dependency,
            // each resolve reads the cache property again.
            builder
                .Register(args => this.ResolveDiskModels(args))
                .As<IEnumerable<IDiskModel>>();
            builder
                .Register(args => this.ResolveVolumeModels(args))
                .As<IEnumerable<IVolumeModel>>();
            builder
                .Register(args => this.ResolveArrayModels(args))
                .As<IEnumerable<IArrayModel>>();
            builder
                .Register(args => this.ResolveOptaneDiskPairModels(args))
                .As<IEnumerable<IOptaneDiskPairModel>>();
            builder
                .Register(args => this.ResolveControllerModels(args))
                .As<IEnumerable<IControllerModel>>();
            builder
                .Register(args => this.ResolveOptaneControllers(args))
                .As<IEnumerable<IOptaneControllerModel>>();
            // The two-argument delegate passes the parameters given to Resolve on to
            // ResolveOptaneDiskPair, so callers must supply them as TypedParameters in the order
            // pair, slow disk, fast disk.
            builder
                .Register((args, p) => this.ResolveOptaneDiskPair(args, p))
                .As<IOptaneDiskPairModel>();
            builder
                .Register(args => this.ResolveVolatileOptaneMigrationModels(args))
                .As<IEnumerable<IVolatileOptaneMigrationModel>>();
            builder
                .Register(args => this.ResolveVolumeVolatileModels(args))
                .As<IEnumerable<IVolumeVolatileModel>>();
            builder
                .Register(args => this.ResolveVolatileOptaneOptimizationModels(args))
                .As<IEnumerable<IOptaneOptimizationInfoModel>>();
            builder
                .Register(args => this.ResolvePortModels(args))
                .As<IEnumerable<IPortModel>>();
            builder
                .Register(args => this.ResolveATAPIDeviceModels(args))
                .As<IEnumerable<IATAPIDeviceModel>>();
            builder
                .Register(args => this.ResolveSystemInfoModels(args))
                .As<IEnumerable<ISystemInfoModel>>();
        }

        /// <summary>
        /// Builds a pair model only when all three positional parameters are present with the right
        /// types and the disk Ids match the pair's handles; otherwise it returns null. Fewer than
        /// three parameters makes ElementAt throw ArgumentOutOfRangeException. Example: a pair with
        /// SlowDiskHandle 3 and FastDiskHandle 7, given disks with Ids 3 then 7, yields a model;
        /// the same disks passed as 7 then 3 yield null.
        /// </summary>
        private IOptaneDiskPairModel ResolveOptaneDiskPair(IComponentContext context, IEnumerable<Parameter> parameters)
        {
            IOptaneDiskPairModel result = null;

            // A parameter of another kind, such as a NamedParameter, or a value of the wrong type
            // turns into null through the as casts instead of throwing.
            IOptaneDiskPair pair = (parameters.ElementAt(0) as TypedParameter)?.Value as IOptaneDiskPair;
            IDiskModel slowDisk = (parameters.ElementAt(1) as TypedParameter)?.Value as IDiskModel;
            IDiskModel fastDisk = (parameters.ElementAt(2) as TypedParameter)?.Value as IDiskModel;

            if (pair != null && slowDisk != null && fastDisk != null && fastDisk.Id == pair.FastDiskHandle && slowDisk.Id == pair.SlowDiskHandle)
            {
                result = new OptaneDiskPairModel(pair, slowDisk, fastDisk);
            }

            return result;
        }

        /// <summary>
        /// Each of these helpers resolves the singleton cache and returns its property value as it
        /// stands at resolve time, with no copy made here.
        /// </summary>
        private IEnumerable<IDiskModel> ResolveDiskModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().DiskModels;
        }

        private IEnumerable<IVolumeModel> ResolveVolumeModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().VolumeModels;
        }

        private IEnumerable<IArrayModel> ResolveArrayModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().ArrayModels;
        }

        private IEnumerable<IControllerModel> ResolveControllerModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().ControllerModels;
        }

        private IEnumerable<IOptaneDiskPairModel> ResolveOptaneDiskPairModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().OptaneDiskPairModels;
        }

        private IEnumerable<IOptaneStatus> ResolveOptaneStatus(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().OptaneStatusModels;
        }

        private IEnumerable<IOptaneControllerModel> ResolveOptaneControllers(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().OptaneControllerModels;
        }

        private IEnumerable<IVolatileOptaneMigrationModel> ResolveVolatileOptaneMigrationModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().VolatileOptaneMigrationModels;
        }

        private IEnumerable<IVolumeVolatileModel> ResolveVolumeVolatileModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().VolumeVolatileModels;
        }

        private IEnumerable<IOptaneOptimizationInfoModel> ResolveVolatileOptaneOptimizationModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().VolatileOptaneOptimizationModels;
        }

        private IEnumerable<IPortModel> ResolvePortModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().PortModels;
        }

        private IEnumerable<ISystemInfoModel> ResolveSystemInfoModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().SystemInfoModels;
        }

        /// <summary>
        /// Same pattern for ATAPI devices: a consumer that keeps the returned sequence holds
        /// whatever the cache gave at the moment it was resolved.
        /// </summary>
        private IEnumerable<IATAPIDeviceModel> ResolveATAPIDeviceModels(IComponentContext context)
        {
            return context.Resolve<IModelsCache>().ATAPIDeviceModels;
        }
    }
}
