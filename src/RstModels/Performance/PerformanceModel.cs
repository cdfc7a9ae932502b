/*
 * Reports the LPM status held by the first system-info model and lets callers change it.
 * SetLPMStatus runs the set action, asks the refresh action to reload data and then re-reads the
 * first system-info model, so IsLPMOn reflects the reloaded state.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstInterfaces.Performance;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RstModels.Performance
{
    public class PerformanceModel : IPerformanceModel
    {
        private IPerformanceActions _performanceActions;
        private IRefreshAction _refreshAction;
        private ISystemInfoModel _systemInfoModel;
        private Func<IEnumerable<ISystemInfoModel>> _systemInfoModelsFunc;

        public PerformanceModel(IPerformanceActions performanceActions,
                                     IRefreshAction refreshAction,
                                     Func<IEnumerable<ISystemInfoModel>> systemInfoModelsFunc)
        {
            _performanceActions = performanceActions;
            _refreshAction = refreshAction;
            _systemInfoModelsFunc = systemInfoModelsFunc;
            // The factory is read here and again after each status change, so changes made
            // elsewhere show in IsLPMOn only after the next SetLPMStatus call.
            _systemInfoModel = _systemInfoModelsFunc().FirstOrDefault();
        }

        public bool IsLPMOn => _systemInfoModel.LPMStatus;

        public async Task<bool> SetLPMStatus(bool status)
        {
            var result = await _performanceActions.SetLPMAction.InvokeAsyc(status);
            await _refreshAction.TryRefreshData();
            // This re-read comes after the refresh, so the cached model is the one produced by the
            // reload and not the snapshot taken before the call.
            _systemInfoModel = _systemInfoModelsFunc().FirstOrDefault();
            return result;
        }
    }
}
