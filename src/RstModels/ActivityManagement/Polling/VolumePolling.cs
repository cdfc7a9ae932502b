/*
 * Reports the progress of one volume to ProgressPolling, choosing that volume by the id passed to
 * Start from models fetched fresh on every read.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RstModels.ActivityManagement.Polling
{
    /// <summary>
    /// Polls the progress of the operation running on one volume.
    /// </summary>
    public class VolumePolling : ProgressPolling, IPolling<uint>
    {
        private Func<IEnumerable<IVolumeVolatileModel>> _volumeVolatileModelsFunc;
        private uint _volumeId;

        public VolumePolling(Func<IEnumerable<IVolumeVolatileModel>> volumeVolatileModelsFunc)
        {
            _volumeVolatileModelsFunc = volumeVolatileModelsFunc;
        }

        public void Start(uint id)
        {
            // Stored before polling begins, so the very first read already targets this volume.
            _volumeId = id;
            StartPolling();
        }

        protected override uint? ReadProgress()
        {
            // Gives null when no current model has the stored id.
            return _volumeVolatileModelsFunc().FirstOrDefault(x => x.Id == _volumeId)?.Progress;
        }
    }
}
