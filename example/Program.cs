/*
 * Loads an RST layout from a JSON file, taken from the first argument or from layout.json beside
 * the executable. It builds the container through Composition and prints controllers, free disks,
 * arrays with their volumes and disks, empty ports, ATAPI devices and the Optane status. It
 * returns 1 when the layout cannot be read or parsed, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Autofac;
using Intel.Optane.Pinning;
using RST.Service;
using RstInterfaces.Components;
using RstInterfaces.Manage;
using RstInterfaces.Optane.Models;

namespace RstModels.Example
{
    /// <summary>
    /// Prints the storage system of an RST layout as the models see it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// 16 * 1024 = 16384, handed to the PinningService constructor as its cache size.
        /// </summary>
        private const ulong PinningCacheSizeMB = 16 * 1024;

        public static int Main(string[] args)
        {
            var layoutPath = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "layout.json");
            RstService rstService;
            try
            {
                // Only IO and JSON errors are caught below; any other exception from Load
                // propagates out of Main.
                rstService = RstService.Load(layoutPath);
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                Console.Error.WriteLine($"Cannot load the layout {layoutPath}: {e.Message}");
                return 1;
            }

            // Disposing the container releases the components it built, but not the IRstData
            // objects, which are registered as externally owned.
            using (var container = Composition.CreateBuilder(rstService, new PinningService(PinningCacheSizeMB)).Build())
            {
                var manage = container.Resolve<IManageModel>();
                var optane = container.Resolve<IOptaneModel>();

                Console.WriteLine("Controllers:");
                // Resolving IEnumerable returns every registered IControllerModel; with none, only
                // the header is printed.
                foreach (var controller in container.Resolve<IEnumerable<IControllerModel>>())
                {
                    Console.WriteLine($"  {controller.Id} {controller.Name} ({controller.ControllerType}), {controller.DiskList.Count()} disks");
                }

                Console.WriteLine("Free disks:");
                foreach (var disk in manage.DiskModels)
                {
                    PrintDisk(disk);
                }

                Console.WriteLine("Arrays:");
                foreach (var array in manage.ArrayModels)
                {
                    Console.WriteLine($"  {array.Name} ({array.State}), {Size(array.TotalSize)}, free {Size(array.FreeSize)}");
                    foreach (var volume in array.Volumes)
                    {
                        Console.WriteLine($"    volume {volume.Name}: {volume.RaidLevel}, {Size(volume.TotalSize)}, {volume.State}");
                    }
                    foreach (var disk in array.Disks)
                    {
                        PrintDisk(disk);
                    }
                }

                // With no empty ports, nothing follows the colon.
                Console.WriteLine($"Empty ports: {string.Join(", ", manage.PortModels.Select(x => x.Id))}");
                foreach (var device in manage.ATAPIDeviceModels)
                {
                    Console.WriteLine($"ATAPI device: {device.Model} on port {device.DiskAddressPort}");
                }
                Console.WriteLine($"Optane memory: {optane.Status}");
            }

            return 0;
        }

        private static void PrintDisk(IDiskModel disk)
        {
            Console.WriteLine($"    disk {disk.Id} {disk.Model}: {disk.Type}, {Size(disk.TotalSize)}, {disk.State}, {disk.Usage}");
        }

        /// <summary>
        /// Integer division by 10^9 (decimal GB) truncates: 1,999,999,999 bytes prints "1 GB", and
        /// anything under 10^9 prints "0 GB".
        /// </summary>
        private static string Size(ulong bytes) => $"{bytes / 1_000_000_000} GB";
    }
}
