/*
 * Bridges the event worker to the rest of the model. For each batch that contains any event, it
 * logs the events and awaits a data refresh. Only then does it forward the event list through
 * RstAnyEvent. The constructor subscribes to the worker and starts it without awaiting. Failures
 * of the worker of type RstDataExceptionBase go to the exception handler.
 */
using RST.Event;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Exceptions;
using System;
using System.Collections.Generic;
using NLog;

namespace RstModels.ActivityManagement.Events
{
    public class EventManager : IRstAnyEventProvider
    {
        #region Private Fields

        private IExceptionRaiser<HsaExceptionBase> _exceptionRaiser;

        private IExceptionHandler _exceptionHandler;

        private IRstEventWorker _eventWorker;

        private ILogger _logger;

        private Func<IRefreshAction> _refreshActionSource;

        #endregion

        #region Ctor

        public EventManager(IExceptionRaiser<HsaExceptionBase> exceptionRaiser, IExceptionHandler exceptionHandler,
            IRstEventWorker eventWorker, Func<IRefreshAction> refreshActionSource, ILogger logger)
        {
            _logger = logger;
            _eventWorker = eventWorker;
            _exceptionRaiser = exceptionRaiser;
            _exceptionHandler = exceptionHandler;
            _eventWorker.AnyEvent += OnAnyEvent;
            _refreshActionSource = refreshActionSource;

            // StartWorker is async void, so the constructor returns before the worker has started.
            StartWorker();
        }

        #endregion

        #region Events

        public event EventHandler<IEnumerable<RstEvents>> RstAnyEvent;

        #endregion

        #region Private Methods

        /// <summary>
        /// Batches for which IsAnyEvent is false are dropped without a refresh or notification.
        /// </summary>
        private async void OnAnyEvent(object sender, RstEventArgs e)
        {
            if (e.rstEvent.IsAnyEvent)
            {
                foreach (var item in e.rstEvent.CurrentEvents)
                {
                    _logger.Info($"Event: {item.ToString()} ");
                }

                // The refresh completes before RstAnyEvent is raised. Awaiters listening to
                // RstAnyEvent therefore only learn of the event after the data has been reloaded,
                // and the actions re-read the models only after that.
                await _refreshActionSource?.Invoke()?.TryRefreshData();

                // Raised with a null sender, and the list is passed on as the worker supplied it.
                RstAnyEvent?.Invoke(null, e.rstEvent.CurrentEvents);
            }
        }

        /// <summary>
        /// Exceptions of type RstDataExceptionBase from starting the worker are passed to the
        /// exception handler instead of reaching the constructor.
        /// </summary>
        private async void StartWorker()
        {
            try
            {
                await _eventWorker.StartWorker();
            }
            catch (RstDataExceptionBase e)
            {
                await _exceptionHandler.Handle(e);
            }
        }

        #endregion
    }
}
