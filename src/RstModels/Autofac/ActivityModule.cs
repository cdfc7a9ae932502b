/*
 * Registers the activity-management services with an Autofac container. One shared action invoker
 * is created, and each action group (array, controller, disk, Optane, performance, RAID, volume)
 * is built by a factory lambda. Each lambda resolves the invoker and usually the RST actions
 * interface, then wraps each native call in a small lambda that it hands to an action object.
 * Model collections are taken as Func delegates, so an action reads the models when it runs rather
 * than when it is built. Event, polling, startup and pinning services are registered by type, and
 * the exception raiser is set to produce HsaException instances.
 */
using Autofac;
using RstInterfaces.Exceptions;
using RstModels.ActivityManagement;
using RstModels.ActivityManagement.Actions;
using RstModels.ActivityManagement.Events;
using RstModels.ActivityManagement.Polling;
using RstModels.Exceptions;
using System.Collections.Generic;
using Autofac.Features.AttributeFilters;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;

namespace RstModels.Autofac
{
    public class ActivityModule : Module
    {
        /// <summary>
        /// Autofac calls this once when the module is registered on a ContainerBuilder; nothing is
        /// resolved until the built container is used.
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            base.Load(builder);

            // SingleInstance makes every group below that resolves IActionInvoker share this one
            // invoker within a container.
            builder.RegisterType<ActionsInvoker>()
                .AsImplementedInterfaces()
                .SingleInstance();
            // No lifetime is set on this or the other group registrations, so Autofac's default
            // applies: each resolve runs the lambda again and builds new action objects.
            builder.Register(args =>
            {
                var invoker = args.Resolve<IActionInvoker>();
                var actions = args.Resolve<RST.Actions.IRstActions>();
                var awaiter = args.Resolve<IEventAsyncAwaiter>();
                // With Autofac's Func<T> relationship, the collection is resolved each time the
                // delegate is invoked, not here. An action that calls it later therefore sees the
                // models registered at that moment.
                var controllers = args.Resolve<System.Func<IEnumerable<IControllerModel>>>();
                var arrays = args.Resolve<System.Func<IEnumerable<IArrayModel>>>();
                // The lambdas capture the resolved IRstActions instance, so the action objects
                // depend only on delegate signatures and not on the RST interface itself.
                return new ArrayActions(new AddDiskToArrayAction(invoker, awaiter,
                        arrays,
                        (id, disks) => actions.ArrayAddDisksToArray(id, disks)),
                    new AddVolumeToArrayAction(invoker,
                        (name, size, arrayId, raidLevel, stripSize) => actions
                            .VolumeCreateFromArray(name, size, arrayId, raidLevel, stripSize), awaiter, arrays, controllers), invoker);
            }).AsImplementedInterfaces();
            builder.Register(args =>
            {
                var invoker = args.Resolve<IActionInvoker>();
                var actions = args.Resolve<RST.Actions.IRstActions>();
                return new ControllerActions(
                    new RebuildOnHotInsertSetStateAction(invoker, (id, status) => actions.RebuildOnHotInsertSetState(id, status)),
                    invoker
                );
            }).AsImplementedInterfaces();
            builder.Register(args =>
            {
                var invoker = args.Resolve<IActionInvoker>();
                var actions = args.Resolve<RST.Actions.IRstActions>();
                var refresh = args.Resolve<System.Func<IRefreshAction>>();
                // The Func<IEnumerable<IDiskModel>> and IEventAsyncAwaiter are resolved separately
                // for each action. Because EventAsyncAwaiter has no SingleInstance, each disk
                // action gets its own awaiter.
                return new DiskActions(new MarkDiskAsAvailableAction(invoker,
                        id => actions.MarkAsAvailable(id), args.Resolve<System.Func<IEnumerable<IDiskModel>>>(), args.Resolve<IEventAsyncAwaiter>()),
                    new MarkDiskAsSpareAction(invoker, id => actions.MarkAsSpare(id), args.Resolve<System.Func<IEnumerable<IDiskModel>>>(),
                        args.Resolve<IEventAsyncAwaiter>()),
                    new ClearDiskMetadataAction(invoker, id => actions.ClearMetadata(id)),
                    new ResetDiskSmartEventAction(invoker, id => actions.DiskResetSmartEvent(id), args.Resolve<System.Func<IEnumerable<IDiskModel>>>(),
                        refresh, args.Resolve<IEventAsyncAwaiter>()),
                    new SafeDeviceRemovalAction(invoker,
                        id => actions.DiskIntelHdSubClassCodeSwitch(id), args.Resolve<System.Func<IEnumerable<IDiskModel>>>(), refresh,
                        args.Resolve<IEventAsyncAwaiter>()),
                    new BaseAction(invoker, () => actions.InitiateReboot()),
                    invoker
                );
            }).AsImplementedInterfaces();
            builder.Register(args =>
            {
                var invoker = args.Resolve<IActionInvoker>();
                var actions = args.Resolve<RST.Actions.IRstActions>();
                // Two BaseAction arguments are passed, disable first and reboot last. Their order
                // must match the OptaneActions constructor, because the types alone would not
                // catch a swap.
                return new OptaneActions(new BaseAction(invoker, () => actions.DisableOptane()),
                    new EnableOptaneWithDisksAction(invoker,
                        (slowDisk, fastDisk) => actions.EnableOptane(slowDisk, fastDisk), args.Resolve<IEventAsyncAwaiter>()),
                    new BaseAction(invoker, () => actions.InitiateReboot()),
                    invoker
                );
            }).AsImplementedInterfaces();
            builder.Register(args =>
            {
                var invoker = args.Resolve<IActionInvoker>();
                var actions = args.Resolve<RST.Actions.IRstActions>();
                return new PerformanceActions(new SetLPMAction(invoker, status => actions.SetLpmStatus(status)),
                    invoker
                );
            }).AsImplementedInterfaces();
            builder.Register(args =>
            {
                var invoker = args.Resolve<IActionInvoker>();
                var awaiter = args.Resolve<IEventAsyncAwaiter>();
                var volumes = args.Resolve<System.Func<IEnumerable<IVolumeModel>>>();
                // The create call goes through the invoker's Actions property instead of a
                // separately resolved IRstActions.
                return new RAIDActions(new CreateVolumeAction(invoker, awaiter,
                        (name, size, disks, preserveDisk, raidLevel, stripSize) => invoker.Actions.VolumeCreateFromDisks(name, size, disks,
                            preserveDisk, raidLevel, stripSize), volumes),
                    invoker
                );
            }).AsImplementedInterfaces();
            builder.Register(args =>
            {
                var invoker = args.Resolve<IActionInvoker>();
                var actions = args.Resolve<RST.Actions.IRstActions>();
                var awaiter = args.Resolve<IEventAsyncAwaiter>();
                var refresh = args.Resolve<System.Func<IRefreshAction>>();
                var volumes = args.Resolve<System.Func<IEnumerable<IVolumeModel>>>();
                var arrays = args.Resolve<System.Func<IEnumerable<IArrayModel>>>();
                // VolumeActions takes the invoker as its first argument, while the other groups
                // take it last.
                return new VolumeActions(invoker,
                    new DeleteVolumeAction(invoker, id => actions.VolumeDelete(id), awaiter, volumes),
                    new InitializeVolumeAction(invoker, id => actions.VolumeInitialize(id), awaiter,
                        volumes),
                    new RenameVolumeAction(invoker, (id, name) => actions.VolumeRename(id, name),
                        awaiter, volumes),
                    new SetVolumeCachePolicyAction(invoker,
                        (id, policy) => actions.VolumeSetCachePolicy(id, policy), refresh, volumes),
                    new VerifyVolumeAction(invoker, (id, repair) => actions.VolumeVerify(id, repair),
                        awaiter, volumes),
                    new IncreaseVolumeSizeAction(invoker,
                        id => actions.VolumeExpand(id, 0), awaiter, volumes),
                    new SetVolumeWindowsFlushingAction(invoker),
                    new VolumeAction(invoker, id => actions.VolumeCancelVerify(id)),
                    new MarkVolumeAsNormalAction(invoker, id => actions.VolumeMarkAsNormal(id), awaiter, volumes),
                    new VolumeRaidLevelChangeAction(invoker,
                        (id, stripSize, raidLevel, diskList) => actions.VolumeRaidLevelModify(id, stripSize, raidLevel, 0, diskList),
                        awaiter, arrays),
                    new RebuildVolumeAction(invoker,
                        (id, replacementDiskId) => actions.VolumeRebuild(id, replacementDiskId))
                );
            }).AsImplementedInterfaces();
            // With the default lifetime, every resolve of IEventAsyncAwaiter above creates a
            // separate awaiter. EventManager, by contrast, is one shared instance.
            builder.RegisterType<EventAsyncAwaiter>()
                .AsImplementedInterfaces();
            builder.RegisterType<EventManager>()
                .AsImplementedInterfaces()
                .SingleInstance();
            // AsSelf in addition to AsImplementedInterfaces lets the pollers be resolved by their
            // concrete type as well as by their interfaces.
            builder.RegisterType<VolumePolling>()
                .AsImplementedInterfaces()
                .AsSelf();
            builder.RegisterType<OptanePolling>()
                .AsImplementedInterfaces()
                .AsSelf();
            // WithAttributeFiltering makes Autofac honour filter attributes, such as key filters,
            // on StartupCheckers' constructor parameters.
            builder.RegisterType<StartupCheckers>()
                .WithAttributeFiltering()
                .AsImplementedInterfaces();
            builder.RegisterType<PinningManager>()
                .AsImplementedInterfaces()
                .SingleInstance();
            // The raiser gets three factories: one from an error code, message, inner exception
            // and critical flag, one from a COM exception, and one from an RST data exception.
            // Each of them returns an HsaException.
            builder.Register<IExceptionRaiser<HsaExceptionBase>>(args => new ExceptionRaiser((errorCode, message, innerEx, isCritical) => new HsaException(errorCode, message, innerEx, isCritical),
                comEx => new HsaException(comEx), rstDataEx => new HsaException(rstDataEx)));
        }
    }
}
