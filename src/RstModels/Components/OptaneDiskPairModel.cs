/*
 * Joins a slow and a fast disk model with the pair's status. IsValid is true only for the No_Error
 * status. Update replaces all three values and raises Updated, and Dispose disposes both disks
 * once.
 */
using System;
using RstInterfaces.Components;
using RST.Types;

namespace RstModels.Components
{
    public class OptaneDiskPairModel : IOptaneDiskPairModel
    {
        public OptaneDiskPairModel(IOptaneDiskPair data, IDiskModel slowDisk, IDiskModel fastDisk)
        {
            Update(data, slowDisk, fastDisk);
        }

        public event EventHandler Updated;

        public IDiskModel SlowDisk { get; private set; }
        public IDiskModel FastDisk { get; private set; }
        public bool IsDisposed { get; private set; }
        public OptaneDiskPairStatusEnum OptaneDiskPairStatus { get; private set; }

        public bool IsValid => OptaneDiskPairStatus == OptaneDiskPairStatusEnum.OptaneDiskPair_Status_No_Error;

        public void Update(IOptaneDiskPair data, IDiskModel slowDisk, IDiskModel fastDisk)
        {
            OptaneDiskPairStatus = data.OptaneDiskPairStatus;
            SlowDisk = slowDisk;
            FastDisk = fastDisk;
            OnUpdated();
        }

        public void Dispose()
        {
            if (IsDisposed)
            {
                return;
            }

            IsDisposed = true;
            // Disposing the pair disposes both disk models it holds, so they should not be used
            // afterwards through any other reference.
            SlowDisk.Dispose();
            FastDisk.Dispose();
        }

        private void OnUpdated()
        {
            Updated?.Invoke(this, new EventArgs());
        }
    }
}
