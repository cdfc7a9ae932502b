using System;
using RST.Types;

namespace RstInterfaces.Components
{
    /// <summary>
    /// A disk and the Optane module that can accelerate it.
    /// </summary>
    public interface IOptaneDiskPairModel : IDisposable
    {
        event EventHandler Updated;

        IDiskModel SlowDisk { get; }
        IDiskModel FastDisk { get; }
        bool IsDisposed { get; }
        OptaneDiskPairStatusEnum OptaneDiskPairStatus { get; }
        bool IsValid { get; }

        void Update(IOptaneDiskPair data, IDiskModel slowDisk, IDiskModel fastDisk);
    }
}
