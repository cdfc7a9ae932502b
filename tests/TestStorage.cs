/*
 * Builds, for each test, the application's Autofac container through Composition.CreateBuilder,
 * over a service loaded from a layout file and a pinning service. The exception handler, toast and
 * settings opener are replaced with recorders that the tests inspect. A caller's register hook
 * runs after these registrations, so a test can swap in its own IRstData or other services.
 * Lookups go through the models cache by name or id and throw unless exactly one model matches.
 * Eventually polls for changes that reach the cache asynchronously, and LayoutWith writes edited
 * copies of the layout for the constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Intel.Optane.Pinning;
using RST.Service;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Utils;
using RstModels.Example;

namespace RstModels.Tests
{
    /// <summary>
    /// A container made as the example makes it, over a fresh stand-in loaded from a layout,
    /// with app-side services that record what the models hand them.
    /// </summary>
    public sealed class TestStorage : IDisposable
    {
        public static readonly string ShippedLayout = Path.Combine(AppContext.BaseDirectory, "layout.json");

        public TestStorage(string layoutPath = null, bool isPinningAvailable = true, Action<ContainerBuilder> register = null)
        {
            // A null path loads the layout copied beside the test binaries.
            Service = RstService.Load(layoutPath ?? ShippedLayout);
            Pinning = new PinningService(1024, isPinningAvailable);
            var builder = Composition.CreateBuilder(Service, Pinning);
            builder.RegisterInstance(Errors).As<IExceptionHandler>();
            builder.RegisterInstance(Toast).As<IToast>();
            builder.RegisterInstance(SettingsOpener).As<ISettingsOpener>();
            // Runs last so that, under Autofac's default of the latest registration winning, a
            // test's own registrations replace the ones above.
            register?.Invoke(builder);
            Container = builder.Build();
        }

        public RstService Service { get; }

        public PinningService Pinning { get; }

        public IContainer Container { get; }

        public RecordingExceptionHandler Errors { get; } = new RecordingExceptionHandler();

        public TestToast Toast { get; } = new TestToast();

        public TestSettingsOpener SettingsOpener { get; } = new TestSettingsOpener();

        /// <summary>
        /// Resolved from the container on each access rather than stored.
        /// </summary>
        public IModelsCache Cache => Container.Resolve<IModelsCache>();

        public T Resolve<T>() => Container.Resolve<T>();

        /// <summary>
        /// Single throws when no model, or more than one, has the name, so a missing or duplicated
        /// volume fails the test at the lookup.
        /// </summary>
        public IVolumeModel Volume(string name) => Cache.VolumeModels.Single(x => x.Name == name);

        public IArrayModel ArrayOf(string volumeName) => Cache.ArrayModels.Single(x => x.Volumes.Any(v => v.Name == volumeName));

        public IDiskModel Disk(uint id) => Cache.DiskModels.Single(x => x.Id == id);

        /// <summary>Waits until the condition holds, for at most ten seconds.</summary>
        public static async Task<bool> Eventually(Func<bool> condition)
        {
            // Checks every 50 ms, 200 times in all, then once more after the last delay. It
            // returns false instead of throwing, so callers wrap it in Assert.True.
            for (var waited = 0; waited < 10000; waited += 50)
            {
                if (condition())
                {
                    return true;
                }
                await Task.Delay(50);
            }
            return condition();
        }

        /// <summary>A copy of the shipped layout, changed by the given edit of its text.</summary>
        public static string LayoutWith(Func<string, string> edit)
        {
            // The N format of a new Guid gives a fresh file name on each call, so tests don't
            // overwrite each other's layouts.
            var path = Path.Combine(Path.GetTempPath(), $"layout-{Guid.NewGuid():N}.json");
            File.WriteAllText(path, edit(File.ReadAllText(ShippedLayout)));
            return path;
        }

        public void Dispose()
        {
            Container.Dispose();
        }
    }

    public class RecordingExceptionHandler : IExceptionHandler
    {
        /// <summary>
        /// A concurrent queue lets exceptions be recorded from any thread while a test reads them.
        /// </summary>
        public ConcurrentQueue<Exception> Handled { get; } = new ConcurrentQueue<Exception>();

        public Task Handle(Exception exception)
        {
            Handled.Enqueue(exception);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns "Error " followed by the code as formatted by string interpolation.
        /// </summary>
        public string GetErrorMessage(ErrorCode errorCode) => $"Error {errorCode}";
    }

    public class TestToast : IToast
    {
        /// <summary>
        /// Volatile, so a test turning it off is seen by threads that call IsEnabled.
        /// </summary>
        public volatile bool Enabled = true;

        public ConcurrentQueue<string> Sent { get; } = new ConcurrentQueue<string>();

        /// <summary>
        /// Each message is recorded as the title, a colon and the message.
        /// </summary>
        public void SendInfo(string title, string message) => Sent.Enqueue($"{title}: {message}");

        public bool IsEnabled() => Enabled;
    }

    public class TestSettingsOpener : ISettingsOpener
    {
        /// <summary>
        /// Incremented atomically; tests read the count directly.
        /// </summary>
        public int Opened;

        public void OpenSettings() => Interlocked.Increment(ref Opened);
    }
}
