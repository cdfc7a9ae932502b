/*
 * Registers the feature-level models from the About, Main, Manage, RAID, Settings, Pinning,
 * Performance and Optane namespaces with Autofac. Each one is exposed under all of its implemented
 * interfaces with the default per-dependency lifetime, so every resolve builds a new instance. The
 * array-add, RAID and settings models also get attribute filtering for keyed constructor
 * arguments, and OptaneModel is given a specific polling implementation.
 */
namespace RstModels.Autofac
{
    using About;
    using global::Autofac;
    using global::Autofac.Core;
    using global::Autofac.Features.AttributeFilters;
    using Main;
    using Manage;
    using Optane;
    using Performance;
    using Pinning;
    using RAID;
    using RstInterfaces;
    using RstInterfaces.ActivityManagement;
    using RstModels.ActivityManagement.Polling;
    using Settings;

    public class FunctionalitiesModule : global::Autofac.Module
    {
        protected override void Load(global::Autofac.ContainerBuilder builder)
        {
            builder
                .RegisterType<MainModel>()
                .AsImplementedInterfaces();
            builder
                .RegisterType<ManageModel>()
                .AsImplementedInterfaces();
            // Attribute filtering lets this model take keyed dependencies marked with filter
            // attributes on its constructor; without it those attributes would be ignored and the
            // default registration used.
            builder
                .RegisterType<AddDiskToArrayModel>()
                .AsImplementedInterfaces()
                .WithAttributeFiltering();
            builder
                .RegisterType<AddVolumeToArrayModel>()
                .AsImplementedInterfaces()
                .WithAttributeFiltering();
            builder
                .RegisterType<RAIDModel>()
                .AsImplementedInterfaces()
                .WithAttributeFiltering();
            builder
                .RegisterType<RAIDDataModel>()
                .AsImplementedInterfaces();
            builder
                .RegisterType<RAIDConfigurationModel>()
                .AsImplementedInterfaces()
                .WithAttributeFiltering();
            builder
                .RegisterType<RAIDConfirmationModel>()
                .AsImplementedInterfaces();
            builder
                .RegisterType<RAIDSelectionModel>()
                .AsImplementedInterfaces()
                .WithAttributeFiltering();
            builder
                .RegisterType<SettingsModel>()
                .AsImplementedInterfaces()
                .WithAttributeFiltering();
            builder
               .RegisterType<PinningAppModel>()
               .AsImplementedInterfaces();
            builder
                .RegisterType<PinningFilesAndFoldersModel>()
                .AsImplementedInterfaces();
            // Being per-dependency, each resolve of a pinned item yields a new, separate object.
            builder
                .RegisterType<PinnedItem>()
                .AsImplementedInterfaces();
            builder
                .RegisterType<PerformanceModel>()
                .AsImplementedInterfaces();
            // Any constructor parameter typed exactly as the non-generic IPolling receives the
            // container's OptanePolling. VolumeModel's mapping in DataModelsModule targets
            // IPolling<uint> instead, so the two rules never match the same parameter.
            builder
                .RegisterType<OptaneModel>()
                .WithParameter(new ResolvedParameter(
                    (pi, ctx) => pi.ParameterType == typeof(IPolling),
                    (pi, ctx) => ctx.Resolve<OptanePolling>()))
                .AsImplementedInterfaces();
            builder
                .RegisterType<CopyrightNotice>()
                .AsImplementedInterfaces();
        }
    }
}
