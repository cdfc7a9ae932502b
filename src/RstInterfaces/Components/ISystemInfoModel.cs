using System;
using System.Collections.Generic;
using RST.Types;

namespace RstInterfaces.Components
{
    /// <summary>
    /// What the service reports of the whole system.
    /// </summary>
    public interface ISystemInfoModel
    {
        event EventHandler Updated;

        bool LPMStatus { get; }
        string OemReservedVolumeName { get; }
        List<string> SupportedActionsSignatures { get; }
        ulong TotalSystemMemory { get; }
        SystemStatusEnum SystemStatus { get; }

        void Update(ISystemInfo systemInfo);
    }
}
