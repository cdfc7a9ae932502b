/*
 * A subclass supplies ReadProgress and calls StartPolling, and listeners then get ProgressEvent
 * every 500 ms. The cancellation source doubles as the running flag, so Stop and Dispose end the
 * loop by cancelling it and clearing it.
 */
using RstUtils;
using System;
using System.Threading;

namespace RstModels.ActivityManagement.Polling
{
    /// <summary>
    /// Reads an operation's progress periodically and raises ProgressEvent until it reaches 100,
    /// or until the progress cannot be read.
    /// </summary>
    public abstract class ProgressPolling : IDisposable
    {
        #region Private Fields

        private static readonly TimeSpan _period = TimeSpan.FromMilliseconds(500);

        private CancellationTokenSource _cancellationSource;

        #endregion

        #region Events

        public event EventHandler<uint> ProgressEvent;

        #endregion

        #region Public Methods

        public bool IsRunning => _cancellationSource != null;

        public void Stop()
        {
            _cancellationSource?.Cancel();
            _cancellationSource = null;
        }

        public void Dispose()
        {
            Stop();
        }

        #endregion

        #region Protected Methods

        protected abstract uint? ReadProgress();

        /// <summary>
        /// It is async void, so callers cannot await it and failures must be caught here. A call
        /// made while a loop is already running returns at once.
        /// </summary>
        protected async void StartPolling()
        {
            if (IsRunning)
            {
                return;
            }

            _cancellationSource = new CancellationTokenSource();
            try
            {
                await PeriodicTask.Run(_period, _cancellationSource.Token, Poll);
            }
            catch (Exception)
            {
                // Exceptions from ReadProgress or from event handlers land here. Stop clears the
                // field, so IsRunning turns false and polling can start again.
                Stop();
            }
        }

        #endregion

        #region Private Methods

        private void Poll()
        {
            var progress = ReadProgress();
            // A null reading raises no event, and polling goes on.
            if (progress.HasValue)
            {
                // Stop runs before the event, so 100 is still reported once. The pending
                // Task.Delay then throws and the loop ends.
                if (progress.Value >= 100)
                {
                    Stop();
                }

                ProgressEvent?.Invoke(this, progress.Value);
            }
        }

        #endregion
    }
}
