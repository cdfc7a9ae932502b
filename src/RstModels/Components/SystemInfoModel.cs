/*
 * Exposes system-wide storage settings taken from a protocol system-info record and reports each
 * refresh through Updated. Update copies four values when a record is given and raises Updated in
 * every case. TotalSystemMemory is not stored; it is queried from SystemMemoryInfo on every read.
 */
using Protocol = RST.Types;
using RstInterfaces.Components;

using System;
using System.Collections.Generic;
using NLog;
using RstUtils;

namespace RstModels.Components
{
    ///<inheritdoc/>
    public class SystemInfoModel : ISystemInfoModel, IUpdatable
    {
        private ILogger _logger;

        ///<inheritdoc/>
        public SystemInfoModel(Protocol.ISystemInfo systemInfo, ILogger logger)
        {
            // The logger is set before Update is called. The Updated event raised by this first
            // Update has no handler attached yet.
            _logger = logger;
            Update(systemInfo);
        }

        ///<inheritdoc/>
        public event EventHandler Updated;
        ///<inheritdoc/>
        public bool LPMStatus { get; private set; }

        ///<inheritdoc/>
        public string OemReservedVolumeName { get; private set; }

        ///<inheritdoc/>
        public List<string> SupportedActionsSignatures { get; private set; }
        
        ///<inheritdoc/>
        public ulong TotalSystemMemory
        {
            get
            {
                // Each read makes a fresh query and nothing is cached, so repeated reads repeat
                // the call.
                var (totalMemorySize, isSizeValid, errCode) = SystemMemoryInfo.GetTotalSize();
                // A failed query is logged with its error code, but the size returned alongside it
                // is still passed back to the caller.
                if (!isSizeValid)
                {
                    _logger.Error($"Getting system memory size failed. GlobalMemoryStatusEx returned error. ErorCode: 0x{errCode}");
                }

                return totalMemorySize;
            }
        }

        ///<inheritdoc/>
        public Protocol.SystemStatusEnum SystemStatus { get; private set; }

        /// <inheritdoc/>
        public void Update(Protocol.ISystemInfo systemInfo)
        {
            // A null record leaves all four values unchanged (their defaults on the first call),
            // yet Updated still fires below.
            if (systemInfo != null)
            {
                LPMStatus = systemInfo.LPMStatus;
                OemReservedVolumeName = systemInfo.OemReservedVolumeName;
                SupportedActionsSignatures = systemInfo.SupportedActions;
                SystemStatus = systemInfo.SystemStatus;
            }

            OnUpdated();
        }

        private void OnUpdated()
        {
            Updated ?.Invoke(this, new EventArgs());
        }
    }
}
