// Stand-in for the Intel Optane pinning service (Intel.Optane.Pinning), which runs on Windows
// beside the RST driver. It keeps what is pinned in memory: the paths are real paths on this
// machine, a path that does not exist is refused, and the cache status is computed from the
// sizes of what is pinned. Refusals come as COMException with an HRESULT, as from the service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Intel.Optane.Pinning
{
    public enum PinDataLocation { None, Cache, Disk }

    public class PinFile
    {
        public PinFile(string name, PinDataLocation dataLocation)
        {
            Name = name;
            DataLocation = dataLocation;
        }

        public string Name { get; }

        public PinDataLocation DataLocation { get; }
    }

    public class PinApplication
    {
        public PinApplication(string displayName, string executablePath)
        {
            DisplayName = displayName;
            ExecutablePath = executablePath;
        }

        public string DisplayName { get; }

        public string ExecutablePath { get; }
    }

    public class FileCacheStatus
    {
        public ulong FileCacheSizeMB { get; set; }
        public ulong SizeSystemCachedFilesMB { get; set; }
        public ulong SizeAppCachedFilesMB { get; set; }
        public ulong SizeUserCachedFilesMB { get; set; }
        public ulong SizeUserUnCachedFilesMB { get; set; }
        public ulong SizeAutoCacheFilesMB { get; set; }
    }

    public interface IPinningServiceApi
    {
        bool IsPinningAvailable { get; }

        IEnumerable<PinFile> GetPinnedFiles();

        void PinFiles(IEnumerable<string> paths);

        void UnpinFiles(IEnumerable<string> paths);

        IEnumerable<PinApplication> GetPinnedApplications();

        void PinApplication(PinApplication application);

        void UnpinApplication(PinApplication application);

        FileCacheStatus GetFileCacheStatus();
    }

    public class PinningService : IPinningServiceApi
    {
        public const int E_PATH_NOT_FOUND = unchecked((int)0x80070003);
        public const int E_NOT_FOUND = unchecked((int)0x80070490);
        public const int E_SERVICE_NOT_ACTIVE = unchecked((int)0x80070426);

        private const ulong BytesInMB = 1024 * 1024;

        private readonly object _lock = new object();
        private readonly List<string> _files = new List<string>();
        private readonly List<PinApplication> _applications = new List<PinApplication>();
        private readonly ulong _fileCacheSizeMB;

        public PinningService(ulong fileCacheSizeMB, bool isPinningAvailable = true)
        {
            _fileCacheSizeMB = fileCacheSizeMB;
            IsPinningAvailable = isPinningAvailable;
        }

        public bool IsPinningAvailable { get; }

        public IEnumerable<PinFile> GetPinnedFiles()
        {
            lock (_lock)
            {
                CheckAvailable();
                ulong cachedMB = 0;
                var result = new List<PinFile>();
                foreach (var path in _files)
                {
                    cachedMB += SizeMB(path);
                    result.Add(new PinFile(path, cachedMB <= _fileCacheSizeMB ? PinDataLocation.Cache : PinDataLocation.Disk));
                }
                return result;
            }
        }

        public void PinFiles(IEnumerable<string> paths)
        {
            lock (_lock)
            {
                CheckAvailable();
                var fullPaths = paths.Select(Path.GetFullPath).ToList();
                var missing = fullPaths.FirstOrDefault(p => !File.Exists(p) && !Directory.Exists(p));
                if (missing != null)
                {
                    throw new COMException($"The path does not exist: {missing}", E_PATH_NOT_FOUND);
                }
                _files.AddRange(fullPaths.Where(p => !_files.Contains(p)).Distinct());
            }
        }

        public void UnpinFiles(IEnumerable<string> paths)
        {
            lock (_lock)
            {
                CheckAvailable();
                var fullPaths = paths.Select(Path.GetFullPath).ToList();
                var notPinned = fullPaths.FirstOrDefault(p => !_files.Contains(p));
                if (notPinned != null)
                {
                    throw new COMException($"The path is not pinned: {notPinned}", E_NOT_FOUND);
                }
                _files.RemoveAll(fullPaths.Contains);
            }
        }

        public IEnumerable<PinApplication> GetPinnedApplications()
        {
            lock (_lock)
            {
                CheckAvailable();
                return _applications.ToList();
            }
        }

        public void PinApplication(PinApplication application)
        {
            lock (_lock)
            {
                CheckAvailable();
                if (!File.Exists(application.ExecutablePath))
                {
                    throw new COMException($"The application does not exist: {application.ExecutablePath}", E_PATH_NOT_FOUND);
                }
                if (!_applications.Any(a => a.ExecutablePath == application.ExecutablePath))
                {
                    _applications.Add(application);
                }
            }
        }

        public void UnpinApplication(PinApplication application)
        {
            lock (_lock)
            {
                CheckAvailable();
                if (_applications.RemoveAll(a => a.ExecutablePath == application.ExecutablePath) == 0)
                {
                    throw new COMException($"The application is not pinned: {application.ExecutablePath}", E_NOT_FOUND);
                }
            }
        }

        public FileCacheStatus GetFileCacheStatus()
        {
            lock (_lock)
            {
                CheckAvailable();
                ulong userMB = (ulong)_files.Sum(p => (decimal)SizeMB(p));
                ulong userCachedMB = Math.Min(userMB, _fileCacheSizeMB);
                return new FileCacheStatus
                {
                    FileCacheSizeMB = _fileCacheSizeMB,
                    SizeAppCachedFilesMB = (ulong)_applications.Sum(a => (decimal)SizeMB(a.ExecutablePath)),
                    SizeUserCachedFilesMB = userCachedMB,
                    SizeUserUnCachedFilesMB = userMB - userCachedMB,
                };
            }
        }

        private void CheckAvailable()
        {
            if (!IsPinningAvailable)
            {
                throw new COMException("The pinning service is not active.", E_SERVICE_NOT_ACTIVE);
            }
        }

        private static ulong SizeMB(string path)
        {
            long bytes = 0;
            if (File.Exists(path))
            {
                bytes = new FileInfo(path).Length;
            }
            else if (Directory.Exists(path))
            {
                bytes = new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
            }
            return ((ulong)bytes + BytesInMB - 1) / BytesInMB;
        }
    }
}
