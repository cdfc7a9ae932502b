/*
 * Awaits one expected device event with a timeout. It collects every event the provider raises
 * after the wait starts, and checks every 500 ms whether the expected one has arrived. The wait's
 * state (expected event, collected events, toast flag and cancellation source) lives in fields, so
 * each WaitOnEvent call replaces the state of the previous one. Whether the wait ended by the
 * event or by the timeout, the handler is removed and the result is logged.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;
using NLog;
using RstInterfaces.Utils;
using RstInterfaces.ActivityManagement;
using RST.Event;
using RstUtils;

namespace RstModels.ActivityManagement.Events
{
    public class EventAsyncAwaiter : IEventAsyncAwaiter
    {
        #region Private Fields

        private RstEvents _expectedEvent;

        private IRstAnyEventProvider _eventProvider;

        /// <summary>
        /// Replaced with a fresh list at the start of each wait, and grown by union in OnAnyEvent
        /// under _eventsLockObj.
        /// </summary>
        private IEnumerable<RstEvents> _currentEvents;

        private ILogger _logger;

        private IResourceFetcher _resourceFetcher;

        private IToast _toast;

        private bool _lanuchToast;

        /// <summary>
        /// Cancelled when the event is seen or when the wait ends. This stops both the delay and
        /// the periodic check.
        /// </summary>
        private CancellationTokenSource _cancelationTokenSource;

        private readonly object _eventsLockObj = new object();

        #endregion

        #region Ctor

        public EventAsyncAwaiter(IRstAnyEventProvider eventProvider, ILogger logger, IToast toast, 
            IResourceFetcher resourceFetcher)
        {
            _eventProvider = eventProvider;
            _resourceFetcher = resourceFetcher;
            _toast = toast;
            _logger = logger;
            _currentEvents = new List<RstEvents>();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Everything up to the first await inside StartWaitingForEvent runs synchronously,
        /// including the subscription. The default waitingTime of 5 gives a 5-second limit, about
        /// ten checks at 500 ms.
        /// </summary>
        public async Task<bool> WaitOnEvent(RstEvents expectedEvent, bool launchToast = true, uint waitingTime = 5)
        {
            lock (_eventsLockObj)
            {
                // Events from an earlier wait are discarded, so only events raised after this call
                // count.
                _currentEvents = new List<RstEvents>();
            }
            _expectedEvent = expectedEvent;
            _lanuchToast = launchToast;
            _cancelationTokenSource = new CancellationTokenSource();
            _eventProvider.RstAnyEvent += OnAnyEvent;

            return await StartWaitingForEvent(TimeSpan.FromSeconds(waitingTime));
        }

        #endregion

        #region Private Methods

        private void OnAnyEvent(object sender, IEnumerable<RstEvents> events)
        {
            lock (_eventsLockObj)
            {
                // Union removes duplicates, so a repeated event is kept once.
                _currentEvents = _currentEvents.Union(events);
            }
        }

        private async Task<bool> StartWaitingForEvent(TimeSpan waitingTime)
        {
            try
            {
                Task delayTask = Task.Delay(waitingTime, _cancelationTokenSource.Token);
                // Once the expected event is seen, the periodic check cancels the token itself.
                // That also cancels the delay task.
                Task eventTask = PeriodicTask.Run(TimeSpan.FromMilliseconds(500), _cancelationTokenSource.Token
                    , HandleEventUsingToast);

                var result = await Task.WhenAny(delayTask, eventTask);

                // When the event arrives, cancelling the token can complete the delay task first
                // as cancelled. The second condition keeps that case a success. False is returned
                // only when time ran out and the expected event was never collected.
                if (result.Id == delayTask.Id && !_currentEvents.Any(x => x == _expectedEvent))
                {
                    _cancelationTokenSource.Cancel();
                    _logger.Warn($"Expected event {_expectedEvent.ToString()} was not received.");

                    return false;
                }

                _cancelationTokenSource.Cancel();
                _logger.Info($"Received expexcted event: {_expectedEvent.ToString()}");

                return true;
            }
            catch (Exception e)
            {
                _logger.Error(e, $"Unknown error during waiting on expexcted event {_expectedEvent.ToString()}");

                return false;
            }
            finally
            {
                // Always unsubscribes. Removing a handler already removed in HandleEventUsingToast
                // has no effect.
                _eventProvider.RstAnyEvent -= OnAnyEvent;
            }
        }

        private void HandleEventUsingToast()
        {
            // Runs on each periodic tick until the expected event is among those collected.
            if (_currentEvents.Any(x => x == _expectedEvent))
            {
                _eventProvider.RstAnyEvent -= OnAnyEvent;
                _cancelationTokenSource.Cancel(throwOnFirstException: false);

                if (_lanuchToast)
                {
                    // The toast title and body come from the resource fetcher. The body is looked
                    // up by the expected event's name.
                    _toast.SendInfo(_resourceFetcher.Fetch(ResourceKeys.RECEIVED_EVENT),
                        _resourceFetcher.Fetch(_expectedEvent.ToString()));
                }
            }
        }

        #endregion
    }
}
