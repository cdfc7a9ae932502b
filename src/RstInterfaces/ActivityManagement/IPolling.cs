using System;

namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// Reports the progress of a running operation until it is done.
    /// </summary>
    public interface IPolling
    {
        event EventHandler<uint> ProgressEvent;

        bool IsRunning { get; }

        void Start();

        void Stop();
    }

    /// <summary>
    /// Reports the progress of the operation running on the given item until it is done.
    /// </summary>
    public interface IPolling<T>
    {
        event EventHandler<uint> ProgressEvent;

        bool IsRunning { get; }

        void Start(T id);

        void Stop();
    }
}
