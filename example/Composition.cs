/*
 * Builds an Autofac ContainerBuilder that registers four model modules and binds the caller's RST
 * service, pinning service and an NLog logger. It also adds private console-writing
 * implementations of the toast, settings, resource and exception-handler services. The caller
 * builds, uses and disposes the container; nothing here resolves a service.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Intel.Optane.Pinning;
using NLog;
using RST.Actions;
using RST.Data.SessionData;
using RST.Event;
using RST.Service;
using RstInterfaces.Exceptions;
using RstInterfaces.Utils;
using RstModels.Autofac;

namespace RstModels.Example
{
    /// <summary>
    /// Joins the models to the RST service and pinning stand-ins and to console versions of
    /// the services that the app's view layer hands in.
    /// </summary>
    public static class Composition
    {
        public static ContainerBuilder CreateBuilder(RstService rstService, IPinningServiceApi pinningService)
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<DataModelsModule>();
            builder.RegisterModule<FunctionalitiesModule>();
            builder.RegisterModule<ActivityModule>();
            builder.RegisterModule<VerifiersModule>();

            // The one rstService object serves both IRstActions and IRstEventWorker, so both
            // resolve to the same instance.
            builder.RegisterInstance(rstService).As<IRstActions, IRstEventWorker>();
            // GetData is called on each resolution, since the default scope is instance per
            // dependency; ExternallyOwned keeps Autofac from disposing the result along with the
            // container.
            builder.Register(c => rstService.GetData()).As<IRstData>().ExternallyOwned();
            builder.RegisterInstance(pinningService).As<IPinningServiceApi>();
            builder.RegisterInstance(LogManager.GetLogger("RstModels")).As<ILogger>();

            builder.RegisterType<ConsoleToast>().As<IToast>();
            builder.RegisterType<ConsoleSettingsOpener>().As<ISettingsOpener>();
            builder.RegisterType<KeyResourceFetcher>().As<IResourceFetcher>();
            builder.RegisterType<ConsoleExceptionHandler>().As<IExceptionHandler>();
            return builder;
        }

        private class ConsoleToast : IToast
        {
            public void SendInfo(string title, string message) => Console.WriteLine($"[toast] {title}: {message}");

            /// <summary>
            /// Always reports enabled, so no toast is skipped.
            /// </summary>
            public bool IsEnabled() => true;
        }

        private class ConsoleSettingsOpener : ISettingsOpener
        {
            public void OpenSettings() => Console.WriteLine("[settings] notification settings opened");
        }

        private class KeyResourceFetcher : IResourceFetcher
        {
            /// <summary>
            /// Returns the key unchanged, so printed resource text shows the key itself.
            /// </summary>
            public string Fetch(string key) => key;
        }

        private class ConsoleExceptionHandler : IExceptionHandler
        {
            public Task Handle(Exception exception)
            {
                // Only HsaExceptionBase carries an ErrorCode; for any other exception code is null
                // and prints as nothing.
                var code = (exception as HsaExceptionBase)?.ErrorCode;
                Console.WriteLine($"[error] {code} {exception.Message}");
                return Task.CompletedTask;
            }

            public string GetErrorMessage(ErrorCode errorCode) => $"Error {errorCode}";
        }
    }
}
