/*
 * Groups the array-level actions behind IArrayActions. Through BaseActions, it reports IsBusy and
 * StatusChange from the shared invoker that also runs these actions.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RST.Types;
using System.Collections.Generic;

namespace RstModels.ActivityManagement.Actions
{
    public class ArrayActions : BaseActions, IArrayActions
    {
        #region Ctor

        /// <summary>
        /// The invoker passed here should be the one the two actions use. Otherwise the busy state
        /// reported by this object would not reflect them.
        /// </summary>
        public ArrayActions(IAction<(IArrayModel, IEnumerable<IDiskModel>)> addDiskToArrayAction, 
            IAction<(IArrayModel, RaidLevelEnum, string)> addVolumeToArrayAction, IActionInvoker actionInvoker)
            : base(actionInvoker)
        {
           AddDiskToArrayAction = addDiskToArrayAction;
           AddVolumeToArrayAction = addVolumeToArrayAction;
        }

        #endregion

        #region Public Propierties

        public IAction<(IArrayModel, IEnumerable<IDiskModel>)> AddDiskToArrayAction { get; }

        public IAction<(IArrayModel, RaidLevelEnum, string)> AddVolumeToArrayAction { get; }

        #endregion
    }
}
