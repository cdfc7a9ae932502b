// Stand-in for the Intel RST service library's events (RST.Event): the notifications the
// service raises when the storage system changes.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RST.Event
{
    public enum RstEvents
    {
        VolumeCreated,
        VolumeDestroyed,
        ArrayParameterChanged,
        RstVolumeNotification,
        RstVolumeSizeChangeNotification,
        RstLongProcessProgressNotification,
        RstArrayOfflineNotification,
        RstDiskNotification,
        RstCacheNotification,
        HST_EVENT_VERIFY_VOLUME,
        HST_EVENT_MIGRATE,
        NODEV_EVENT_BOOT_VOLUME_MIGR_IN_PROGRESS,
        NODEV_EVENT_BOOT_VOLUME_MIGR_COMPLETED,
    }

    /// <summary>The events raised together in one notification.</summary>
    public class RstEvent
    {
        public RstEvent(IEnumerable<RstEvents> currentEvents)
        {
            CurrentEvents = new List<RstEvents>(currentEvents);
        }

        public bool IsAnyEvent => CurrentEvents.Count > 0;

        public List<RstEvents> CurrentEvents { get; }
    }

    public class RstEventArgs : EventArgs
    {
        public RstEventArgs(RstEvent rstEvent)
        {
            this.rstEvent = rstEvent;
        }

        public RstEvent rstEvent { get; }
    }

    public interface IRstEventWorker
    {
        event EventHandler<RstEventArgs> AnyEvent;

        Task StartWorker();
    }
}
