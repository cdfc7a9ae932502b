/*
 * Turns the buffer-flush setting of a volume on or off by calling the invoker's own action set
 * directly. No expression is compiled, so the support check is defined here instead.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class SetVolumeWindowsFlushingAction : BaseAction<(IVolumeModel volume, bool enable)>
    {
        /// <summary>
        /// No expression is passed to the base, which is why IsSupported is overridden below.
        /// </summary>
        public SetVolumeWindowsFlushingAction(IActionInvoker invoker) : base(invoker, null)
        {
        }

        /// <summary>
        /// Support is decided by asking the invoker whether the flush-setting call is supported,
        /// using fixed arguments rather than a real volume.
        /// </summary>
        public override bool IsSupported => _invoker.CheckActionSupport(() => _invoker.Actions.VolumeSetCacheBufferFlushSetting(0, false));

        protected override async Task<bool> InvokeAsyncCore((IVolumeModel volume, bool enable) args)
        {
            // A null volume returns false without running the call. Otherwise the invoker's
            // success flag is returned, with no read-back.
            return args.volume.IsNotNull() && await _invoker.TryInvokeAction(() => _invoker.Actions.VolumeSetCacheBufferFlushSetting(args.volume.Id, args.enable));
        }
    }
}
