// Stand-in for the Intel RST service and driver (which cannot run here): one in-memory storage
// system loaded from a JSON layout. Actions change the state as the service would, snapshots are
// computed from that state, and long operations advance on a timer, raising an event when they settle.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RST.Actions;
using RST.Data.SessionData;
using RST.Event;
using RST.Types;

namespace RST.Service
{
    /// <summary>The error numbers the stand-in returns when it refuses a request.</summary>
    public static class RstErrors
    {
        public const uint Success = 0;
        public const uint UnknownId = 0x1001;
        public const uint InvalidRequest = 0x1002;
        public const uint DiskNotFree = 0x1003;
        public const uint NoSpace = 0x1004;
        public const uint WrongDiskCount = 0x1005;
        public const uint InvalidName = 0x1006;
        public const uint NothingToDo = 0x1007;
    }

    public sealed class RstService : IRstActions, IRstEventWorker, IDisposable
    {
        private const int _maxNameLength = 16;
        private const uint _settleTicks = 8;

        private static readonly HashSet<VolumeStateEnum> _degradedStates = new HashSet<VolumeStateEnum>
        {
            VolumeStateEnum.Degraded, VolumeStateEnum.DegradedVerifying, VolumeStateEnum.WriteDegradedNeedBackup,
            VolumeStateEnum.WritePassthrough, VolumeStateEnum.WriteThrough, VolumeStateEnum.WriteThroughDegradedVerify,
            VolumeStateEnum.Verify, VolumeStateEnum.VerifyNeedBackup, VolumeStateEnum.VerifyPassthrough,
            VolumeStateEnum.VerifyPassthrough2Disk, VolumeStateEnum.VerifyWriteDegradedNeedBackup, VolumeStateEnum.VerifyWriteThrough,
        };

        private readonly object _lock = new object();
        private readonly RstLayout _state;
        private readonly Timer _timer;
        private bool _timerRunning;
        private bool _disposed;
        private uint _nextArrayId;
        private uint _nextVolumeId;

        private readonly record struct Outcome(uint Code, RstEvents[] Events);

        private RstService(RstLayout layout)
        {
            _state = layout;
            _nextArrayId = layout.Arrays.Select(a => a.Id).DefaultIfEmpty(0u).Max() + 1;
            _nextVolumeId = layout.Volumes.Select(v => v.Id).DefaultIfEmpty(0u).Max() + 1;
            _timer = new Timer(OnTick);
        }

        /// <summary>Reads a layout file and starts the stand-in on it.</summary>
        /// <exception cref="System.IO.FileNotFoundException">The file does not exist.</exception>
        /// <exception cref="System.IO.InvalidDataException">The layout is empty.</exception>
        public static RstService Load(string layoutPath) => new RstService(RstLayout.Read(layoutPath));

        public event EventHandler<RstEventArgs> AnyEvent;

        /// <summary>Events are raised as the state changes; there is nothing to start.</summary>
        public Task StartWorker() => Task.CompletedTask;

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _timer.Dispose();
            }
        }

        #region Snapshot

        /// <summary>A copy of the current state; later changes do not alter it.</summary>
        public IRstData GetData()
        {
            lock (_lock)
            {
                var volumes = _state.Volumes.Select(v =>
                {
                    var copy = v.Clone();
                    copy.TotalSize = Capacity(RaidType(v.RaidLevel), Members(v.ArrayId).Count, v.PerDiskBytes);
                    copy.IsExpandable = FreePerDisk(v.ArrayId) > 0;
                    return copy;
                }).ToList();
                var arrays = _state.Arrays.Select(a =>
                {
                    var copy = a.Clone();
                    var members = Members(a.Id);
                    copy.MinDiskSize = MinSize(members);
                    copy.TotalSize = copy.MinDiskSize * (ulong)members.Count;
                    copy.FreeSize = FreePerDisk(a.Id) * (ulong)members.Count;
                    copy.NumberOfDisks = (uint)members.Count;
                    copy.NumberOfVolumes = (uint)VolumesOf(a.Id).Count;
                    copy.State = IsDegraded(a.Id) ? ArrayStateEnum.Degraded : ArrayStateEnum.Normal;
                    return copy;
                }).ToList();
                var controllers = _state.Controllers.Select(c =>
                {
                    var copy = c.Clone();
                    copy.RemainingVolumeSlots = FreeVolumeSlots(c);
                    return copy;
                }).ToList();
                return new RstSnapshot
                {
                    DiskList = _state.Disks.Select(d => d.Clone()).ToList(),
                    VolumeList = volumes,
                    RaidArrayList = arrays,
                    ControllerList = controllers,
                    RaidTypeList = _state.RaidTypes.Select(t => t.Clone()).ToList(),
                    PhysicalInterfaceList = _state.Ports.Select(p => p.Clone()).ToList(),
                    SystemInfoList = new List<ISystemInfo> { _state.SystemInfo.Clone() },
                    OptaneInfoList = _state.OptaneInfos.Select(o => o.Clone()).ToList(),
                    OptaneDiskPairList = _state.OptaneDiskPairs.Select(p => p.Clone()).ToList(),
                    VolumeVolatileList = _state.Volumes.Select(v => new RstVolumeVolatile(v.Id, v.ArrayId, Reported(v.Progress))).ToList(),
                    OptaneMigrationProgressList = _state.OptaneInfos.Select(o => new RstOptaneMigrationProgress(
                        Controller(o.ControllerID).ControllerScsiHost, Reported(o.MigrationProgress).Value, Reported(o.MigrationProgress).Value,
                        Reported(o.MigrationProgress).Value)).ToList(),
                    OptaneOptimizationInfoList = _state.OptaneInfos.Select(o => new RstOptaneOptimizationInfo(0, 0, 0, o.IsMigrating)).ToList(),
                };
            }
        }

        #endregion

        #region Volume and array actions

        public uint VolumeCreateFromDisks(string name, ulong size, List<uint> disks, uint preservedDisk, RaidLevelEnum raidLevel, StripSizeEnum stripSize) => Run(() =>
        {
            var nameCode = CheckName(name, null);
            var code = TakeFreeDisks(disks, 0, out var members);
            code = nameCode != 0 ? nameCode : code;
            if (code != 0)
                return Fail(code);
            if (members.Count == 0)
                return Fail(RstErrors.WrongDiskCount);
            var controller = Controller(members[0].ControllerId);
            var type = SupportedType(controller, raidLevel);
            if (type == null || !IsStripSupported(type, controller, stripSize) || FreeVolumeSlots(controller) == 0
                || (preservedDisk != 0 && members.All(d => d.Id != preservedDisk)))
            {
                return Fail(RstErrors.InvalidRequest);
            }
            if (members.Count < type.MinDisks || members.Count > MaxDisks(type, controller)
                || DisksInArrays(controller) + members.Count > controller.TotalDisksSupported)
            {
                return Fail(RstErrors.WrongDiskCount);
            }
            var perDisk = PerDiskFor(size, type, members.Count, MinSize(members));
            if (perDisk == 0)
                return Fail(RstErrors.NoSpace);

            var array = new RstArray { Id = _nextArrayId++, ControllerId = controller.Id, IsWriteCacheEnabled = WriteCachePolicyEnum.Off };
            array.Name = $"Array_{array.Id:D4}";
            _state.Arrays.Add(array);
            foreach (var disk in members)
            {
                disk.ArrayId = array.Id;
                disk.HasPartition = disk.HasPartition && disk.Id == preservedDisk;
            }
            AddVolume(name, array, members, type, stripSize, perDisk, members.Any(d => d.HasPartition));
            return Ok(RstEvents.VolumeCreated);
        });

        public uint VolumeCreateFromArray(string name, ulong size, uint arrayId, RaidLevelEnum raidLevel, StripSizeEnum stripSize) => Run(() =>
        {
            var code = CheckName(name, null);
            if (code != 0)
                return Fail(code);
            var array = FindArray(arrayId);
            if (array == null)
                return Fail(RstErrors.UnknownId);
            var controller = Controller(array.ControllerId);
            var members = Members(array.Id);
            var type = SupportedType(controller, raidLevel);
            if (type == null || !IsStripSupported(type, controller, stripSize) || FreeVolumeSlots(controller) == 0
                || VolumesOf(array.Id).Count >= controller.VolumesPerArraySupported)
            {
                return Fail(RstErrors.InvalidRequest);
            }
            if (members.Count < type.MinDisks || members.Count > MaxDisks(type, controller))
                return Fail(RstErrors.WrongDiskCount);
            var perDisk = PerDiskFor(size, type, members.Count, FreePerDisk(array.Id));
            if (perDisk == 0)
                return Fail(RstErrors.NoSpace);
            AddVolume(name, array, members, type, stripSize, perDisk, false);
            return Ok(RstEvents.VolumeCreated);
        });

        public uint ArrayAddDisksToArray(uint arrayId, List<uint> disks) => Run(() =>
        {
            var array = FindArray(arrayId);
            if (array == null)
                return Fail(RstErrors.UnknownId);
            if (disks == null || disks.Count == 0)
                return Fail(RstErrors.NothingToDo);
            var code = TakeFreeDisks(disks, array.ControllerId, out var added);
            if (code != 0)
                return Fail(code);
            var members = Members(array.Id);
            var volumes = VolumesOf(array.Id);
            var controller = Controller(array.ControllerId);
            var count = members.Count + added.Count;
            if (volumes.Any(v => v.Operation != VolumeOperation.None))
                return Fail(RstErrors.InvalidRequest);
            if (added.Any(d => d.TotalSize < MinSize(members)))
                return Fail(RstErrors.NoSpace);
            if (count > controller.DisksPerArraySupported || volumes.Any(v => count > MaxDisks(RaidType(v.RaidLevel), controller)))
                return Fail(RstErrors.WrongDiskCount);
            JoinArray(added, array);
            return Ok(RstEvents.ArrayParameterChanged);
        });

        public uint VolumeDelete(uint volumeId) => Run(() =>
        {
            var volume = FindVolume(volumeId);
            if (volume == null)
                return Fail(RstErrors.UnknownId);
            if (volume.IsSystemVolume)
                return Fail(RstErrors.InvalidRequest);
            _state.Volumes.Remove(volume);
            if (VolumesOf(volume.ArrayId).Count == 0)
            {
                foreach (var disk in Members(volume.ArrayId))
                {
                    disk.ArrayId = 0;
                    disk.Usage = DiskUsageEnum.Data;
                    disk.State = DiskStateEnum.Normal;
                    disk.HasPartition = false;
                }
                _state.Arrays.Remove(FindArray(volume.ArrayId));
            }
            return Ok(RstEvents.VolumeDestroyed);
        });

        public uint VolumeRename(uint volumeId, string name) => OnVolume(volumeId, volume =>
        {
            var code = CheckName(name, volume);
            if (code != 0)
                return Fail(code);
            volume.Name = name;
            return Ok(RstEvents.RstLongProcessProgressNotification);
        });

        public uint VolumeInitialize(uint volumeId) => OnVolume(volumeId, volume =>
        {
            if (volume.Operation != VolumeOperation.None || volume.State != VolumeStateEnum.Normal)
                return Fail(RstErrors.InvalidRequest);
            if (volume.IsInitialized)
                return Fail(RstErrors.NothingToDo);
            volume.State = VolumeStateEnum.Initializing;
            StartOperation(volume, VolumeOperation.Initialize);
            return Ok(RstEvents.RstArrayOfflineNotification);
        });

        public uint VolumeVerify(uint volumeId, bool repair) => OnVolume(volumeId, volume =>
        {
            if (volume.Operation != VolumeOperation.None || volume.State != VolumeStateEnum.Normal || !volume.IsInitialized
                || (repair && !RaidType(volume.RaidLevel).IsRedundant))
            {
                return Fail(RstErrors.InvalidRequest);
            }
            volume.State = repair ? VolumeStateEnum.VOLUME_STATE_VERIFY_AND_FIX : VolumeStateEnum.VOLUME_STATE_VERIFY;
            StartOperation(volume, VolumeOperation.Verify);
            return Ok(RstEvents.HST_EVENT_VERIFY_VOLUME);
        });

        public uint VolumeCancelVerify(uint volumeId) => OnVolume(volumeId, volume =>
        {
            if (volume.Operation != VolumeOperation.Verify && volume.Operation != VolumeOperation.Initialize)
                return Fail(RstErrors.InvalidRequest);
            volume.Operation = VolumeOperation.None;
            volume.State = VolumeStateEnum.Normal;
            return Ok(RstEvents.RstVolumeNotification);
        });

        public uint VolumeExpand(uint volumeId, ulong newSize) => OnVolume(volumeId, volume =>
        {
            if (volume.Operation != VolumeOperation.None)
                return Fail(RstErrors.InvalidRequest);
            var type = RaidType(volume.RaidLevel);
            var count = Members(volume.ArrayId).Count;
            var available = volume.PerDiskBytes + FreePerDisk(volume.ArrayId);
            if (available == volume.PerDiskBytes)
                return Fail(RstErrors.NoSpace);
            if (newSize != 0 && newSize <= Capacity(type, count, volume.PerDiskBytes))
                return Fail(RstErrors.InvalidRequest);
            var perDisk = PerDiskFor(newSize, type, count, available);
            if (perDisk == 0)
                return Fail(RstErrors.NoSpace);
            volume.PerDiskBytes = perDisk;
            return Ok(RstEvents.RstVolumeSizeChangeNotification);
        });

        public uint VolumeMarkAsNormal(uint volumeId) => OnVolume(volumeId, volume =>
        {
            if (volume.State == VolumeStateEnum.Normal)
                return Fail(RstErrors.NothingToDo);
            volume.State = VolumeStateEnum.Normal;
            volume.Operation = VolumeOperation.None;
            return Ok(RstEvents.RstVolumeNotification);
        });

        public uint VolumeSetCachePolicy(uint volumeId, VolumeCachePolicyEnum policy) => OnVolume(volumeId, volume =>
        {
            volume.CachePolicy = policy;
            return Ok(RstEvents.RstVolumeNotification);
        });

        public uint VolumeSetCacheBufferFlushSetting(uint volumeId, bool enable) => OnVolume(volumeId, volume =>
        {
            volume.WindowsFlushingEnabled = enable;
            return Ok(RstEvents.RstVolumeNotification);
        });

        public uint VolumeRaidLevelModify(uint volumeId, StripSizeEnum stripSize, RaidLevelEnum raidLevel, ulong newSize, List<uint> disks) => OnVolume(volumeId, volume =>
        {
            if (raidLevel == volume.RaidLevel)
                return Fail(RstErrors.NothingToDo);
            var array = FindArray(volume.ArrayId);
            var controller = Controller(array.ControllerId);
            var target = SupportedType(controller, raidLevel);
            if (volume.Operation != VolumeOperation.None || volume.State != VolumeStateEnum.Normal || VolumesOf(array.Id).Count != 1
                || target == null || !RaidType(volume.RaidLevel).SupportedMigrations.Contains(raidLevel)
                || !IsStripSupported(target, controller, stripSize))
            {
                return Fail(RstErrors.InvalidRequest);
            }
            var code = TakeFreeDisks(disks, array.ControllerId, out var added);
            if (code != 0)
                return Fail(code);
            var members = Members(array.Id);
            var minSize = MinSize(members);
            var count = members.Count + added.Count;
            if (added.Any(d => d.TotalSize < minSize))
                return Fail(RstErrors.NoSpace);
            if (count < target.MinDisks || count > MaxDisks(target, controller))
                return Fail(RstErrors.WrongDiskCount);
            var perDisk = volume.PerDiskBytes;
            if (newSize != 0)
            {
                perDisk = PerDiskFor(newSize, target, count, minSize);
                if (perDisk == 0)
                    return Fail(RstErrors.NoSpace);
                if (perDisk < volume.PerDiskBytes)
                    return Fail(RstErrors.InvalidRequest);
            }
            JoinArray(added, array);
            volume.RaidLevel = raidLevel;
            volume.StripSize = stripSize;
            volume.PerDiskBytes = perDisk;
            StartOperation(volume, VolumeOperation.Migrate);
            return Ok(RstEvents.HST_EVENT_MIGRATE);
        });

        public uint VolumeRebuild(uint volumeId, uint diskId) => OnVolume(volumeId, volume =>
        {
            var disk = FindDisk(diskId);
            if (disk == null)
                return Fail(RstErrors.UnknownId);
            var array = FindArray(volume.ArrayId);
            var controller = Controller(array.ControllerId);
            var members = Members(array.Id);
            if (volume.Operation != VolumeOperation.None || !_degradedStates.Contains(volume.State)
                || !RaidType(volume.RaidLevel).IsRedundant || disk.ControllerId != array.ControllerId)
            {
                return Fail(RstErrors.InvalidRequest);
            }
            if (!IsFree(disk))
                return Fail(RstErrors.DiskNotFree);
            if (disk.TotalSize < MinSize(members))
                return Fail(RstErrors.NoSpace);
            if (members.Count + 1 > MaxDisks(RaidType(volume.RaidLevel), controller))
                return Fail(RstErrors.WrongDiskCount);
            JoinArray(new[] { disk }, array);
            foreach (var rebuilt in VolumesOf(array.Id).Where(v => _degradedStates.Contains(v.State) && RaidType(v.RaidLevel).IsRedundant))
            {
                rebuilt.State = VolumeStateEnum.Rebuild;
                StartOperation(rebuilt, VolumeOperation.Rebuild);
            }
            return Ok(RstEvents.RstVolumeNotification);
        });

        #endregion

        #region Disk, controller and system actions

        public uint MarkAsSpare(uint diskId) => OnDisk(diskId, disk =>
        {
            if (!IsFree(disk))
                return Fail(RstErrors.DiskNotFree);
            if (!Controller(disk.ControllerId).SupportedFeatures.Contains(ControllerFeaturesEnum.MarkAsSpare))
                return Fail(RstErrors.InvalidRequest);
            disk.Usage = DiskUsageEnum.Spare;
            return Ok(RstEvents.RstDiskNotification);
        });

        public uint MarkAsAvailable(uint diskId) => OnDisk(diskId, disk =>
        {
            if (disk.Usage != DiskUsageEnum.Spare)
                return Fail(RstErrors.InvalidRequest);
            disk.Usage = DiskUsageEnum.Data;
            return Ok(RstEvents.RstDiskNotification);
        });

        public uint ClearMetadata(uint diskId) => OnDisk(diskId, disk =>
        {
            if (disk.ArrayId != 0)
                return Fail(RstErrors.InvalidRequest);
            var stale = disk.Usage == DiskUsageEnum.Unknown || disk.Usage == DiskUsageEnum.MissingRaid0Array
                || disk.Usage == DiskUsageEnum.MissingRaid1Array || disk.State == DiskStateEnum.Ghost;
            if (!stale)
                return Fail(RstErrors.NothingToDo);
            disk.Usage = DiskUsageEnum.Data;
            disk.State = DiskStateEnum.Normal;
            return Ok(RstEvents.RstDiskNotification);
        });

        public uint DiskResetSmartEvent(uint diskId) => OnDisk(diskId, disk =>
        {
            if (disk.State != DiskStateEnum.SmartPredFail)
                return Fail(RstErrors.NothingToDo);
            disk.State = DiskStateEnum.Normal;
            return Ok(RstEvents.RstDiskNotification);
        });

        public uint DiskIntelHdSubClassCodeSwitch(uint diskId) => OnDisk(diskId, disk =>
        {
            if (disk.HDRaidSubClassCodeInRaid != true)
                return Fail(disk.HDRaidSubClassCodeInRaid == null ? RstErrors.InvalidRequest : RstErrors.NothingToDo);
            disk.HDRaidSubClassCodeInRaid = false;
            disk.HDRaidSubClassCodeSwitchCounter = (disk.HDRaidSubClassCodeSwitchCounter ?? 0) + 1;
            return Ok(RstEvents.RstDiskNotification);
        });

        public uint RebuildOnHotInsertSetState(uint controllerId, bool enable) => Run(() =>
        {
            var controller = Controller(controllerId);
            if (controller == null)
                return Fail(RstErrors.UnknownId);
            if (!controller.SupportedFeatures.Contains(ControllerFeaturesEnum.RebuildOnHotInsert))
                return Fail(RstErrors.InvalidRequest);
            controller.RohiEnabled = enable;
            return Ok();
        });

        public uint SetLpmStatus(bool enable) => Run(() =>
        {
            _state.SystemInfo.LPMStatus = enable;
            return Ok();
        });

        public uint EnableOptane(uint slowDisk, uint fastDisk) => Run(() =>
        {
            var slow = FindDisk(slowDisk);
            var fast = FindDisk(fastDisk);
            if (slow == null || fast == null)
                return Fail(RstErrors.UnknownId);
            var pair = _state.OptaneDiskPairs.FirstOrDefault(p => p.FastDiskHandle == fastDisk && p.SlowDiskHandle == slowDisk);
            var info = _state.OptaneInfos.FirstOrDefault(o => o.ControllerID == fast.ControllerId);
            if (pair == null || pair.OptaneDiskPairStatus != OptaneDiskPairStatusEnum.OptaneDiskPair_Status_No_Error
                || info == null || info.IsMigrating)
            {
                return Fail(RstErrors.InvalidRequest);
            }
            if (info.InitialDataLocation != OptaneInitialDataLocationEnum.None)
                return Fail(RstErrors.NothingToDo);
            if (slow.ArrayId != 0 || fast.ArrayId != 0)
                return Fail(RstErrors.DiskNotFree);
            var controller = Controller(info.ControllerID);
            if (FreeVolumeSlots(controller) < controller.OptaneNeededVolumeSlots)
                return Fail(RstErrors.NoSpace);
            info.FastDiskHandle = fastDisk;
            info.AcceleratedDiskHandle = slowDisk;
            info.InitialDataLocation = OptaneInitialDataLocationEnum.FastDisk;
            info.OperationStatus = OptaneOperationStatusEnum.Completed;
            info.IsRestartRequired = true;
            return Ok(RstEvents.RstCacheNotification);
        });

        public uint DisableOptane() => Run(() =>
        {
            var info = _state.OptaneInfos.FirstOrDefault(o => o.InitialDataLocation != OptaneInitialDataLocationEnum.None && !o.IsMigrating);
            if (info == null)
                return Fail(RstErrors.NothingToDo);
            info.OperationStatus = OptaneOperationStatusEnum.Migration;
            info.IsMigrating = true;
            info.MigrationProgress = 0;
            EnsureTimer();
            return Ok(RstEvents.NODEV_EVENT_BOOT_VOLUME_MIGR_IN_PROGRESS);
        });

        public uint InitiateReboot() => Run(() =>
        {
            foreach (var info in _state.OptaneInfos)
            {
                info.IsRestartRequired = false;
            }
            return Ok();
        });

        #endregion

        #region Operations with progress

        private void StartOperation(RstVolume volume, VolumeOperation operation)
        {
            volume.Operation = operation;
            volume.Progress = 0;
            EnsureTimer();
        }

        /// <summary>The progress as the driver reports it: it holds at 100 for a while before the state settles.</summary>
        private static uint? Reported(uint? progress) => progress.HasValue ? Math.Min(100u, progress.Value) : null;

        private void EnsureTimer()
        {
            if (!_timerRunning && !_disposed)
            {
                var tick = _state.Settings.ProgressTickMilliseconds;
                _timer.Change(tick, tick);
                _timerRunning = true;
            }
        }

        private void OnTick(object _)
        {
            var events = new List<RstEvents>();
            lock (_lock)
            {
                if (_disposed)
                {
                    return;
                }
                var step = _state.Settings.ProgressStepPercent;
                foreach (var volume in _state.Volumes.Where(v => v.Operation != VolumeOperation.None))
                {
                    volume.Progress = (volume.Progress ?? 0) + step;
                    if (volume.Progress >= 100 + step * _settleTicks)
                    {
                        volume.Progress = 100;
                        if (volume.Operation == VolumeOperation.Initialize)
                        {
                            volume.IsInitialized = true;
                        }
                        if (volume.Operation != VolumeOperation.Migrate)
                        {
                            volume.State = VolumeStateEnum.Normal;
                        }
                        volume.Operation = VolumeOperation.None;
                        events.Add(RstEvents.RstVolumeNotification);
                    }
                }
                foreach (var info in _state.OptaneInfos.Where(o => o.IsMigrating))
                {
                    info.MigrationProgress += step;
                    if (info.MigrationProgress >= 100 + step * _settleTicks)
                    {
                        info.MigrationProgress = 100;
                        info.IsMigrating = false;
                        info.OperationStatus = OptaneOperationStatusEnum.Completed;
                        info.InitialDataLocation = OptaneInitialDataLocationEnum.None;
                        info.IsRestartRequired = true;
                        events.Add(RstEvents.NODEV_EVENT_BOOT_VOLUME_MIGR_COMPLETED);
                    }
                }
                if (_state.Volumes.All(v => v.Operation == VolumeOperation.None) && _state.OptaneInfos.All(o => !o.IsMigrating))
                {
                    _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    _timerRunning = false;
                }
            }
            try
            {
                Raise(events);
            }
            catch (Exception e)
            {
                // A handler's failure must not end the process from a timer thread.
                Trace.TraceError($"RstService: an event handler failed: {e}");
            }
        }

        #endregion

        #region Helpers

        private uint Run(Func<Outcome> action)
        {
            Outcome outcome;
            lock (_lock)
            {
                outcome = action();
            }
            Raise(outcome.Events);
            return outcome.Code;
        }

        private uint OnVolume(uint volumeId, Func<RstVolume, Outcome> action) =>
            Run(() => FindVolume(volumeId) is RstVolume volume ? action(volume) : Fail(RstErrors.UnknownId));

        private uint OnDisk(uint diskId, Func<RstDisk, Outcome> action) =>
            Run(() => FindDisk(diskId) is RstDisk disk ? action(disk) : Fail(RstErrors.UnknownId));

        private static Outcome Ok(params RstEvents[] events) => new Outcome(RstErrors.Success, events);

        private static Outcome Fail(uint code) => new Outcome(code, Array.Empty<RstEvents>());

        private void Raise(IEnumerable<RstEvents> events)
        {
            foreach (var ev in events)
            {
                AnyEvent?.Invoke(this, new RstEventArgs(new RstEvent(new[] { ev })));
            }
        }

        private RstDisk FindDisk(uint id) => _state.Disks.FirstOrDefault(d => d.Id == id);

        private RstVolume FindVolume(uint id) => _state.Volumes.FirstOrDefault(v => v.Id == id);

        private RstArray FindArray(uint id) => _state.Arrays.FirstOrDefault(a => a.Id == id);

        private RstController Controller(uint id) => _state.Controllers.FirstOrDefault(c => c.Id == id);

        private RstRaidType RaidType(RaidLevelEnum level) => _state.RaidTypes.FirstOrDefault(t => t.RaidLevel == level);

        private List<RstDisk> Members(uint arrayId) => _state.Disks.Where(d => d.ArrayId == arrayId).ToList();

        private List<RstVolume> VolumesOf(uint arrayId) => _state.Volumes.Where(v => v.ArrayId == arrayId).ToList();

        private static ulong MinSize(IEnumerable<RstDisk> disks) => disks.Select(d => d.TotalSize).DefaultIfEmpty(0UL).Min();

        private ulong FreePerDisk(uint arrayId)
        {
            var used = VolumesOf(arrayId).Aggregate(0UL, (sum, v) => sum + v.PerDiskBytes);
            var min = MinSize(Members(arrayId));
            return min > used ? min - used : 0;
        }

        /// <summary>A redundant volume of the array lacks a member.</summary>
        private bool IsDegraded(uint arrayId)
        {
            var count = Members(arrayId).Count;
            return VolumesOf(arrayId).Select(v => RaidType(v.RaidLevel)).Any(t => t.IsRedundant && count < t.MinDisks);
        }

        private uint FreeVolumeSlots(RstController controller)
        {
            var used = _state.Volumes.Count(v => FindArray(v.ArrayId)?.ControllerId == controller.Id);
            return controller.TotalVolumesSupported > used ? controller.TotalVolumesSupported - (uint)used : 0;
        }

        private int DisksInArrays(RstController controller) =>
            _state.Disks.Count(d => d.ControllerId == controller.Id && d.ArrayId != 0);

        private RstRaidType SupportedType(RstController controller, RaidLevelEnum level) =>
            controller.SupportedRaidLevel.Contains(level) ? RaidType(level) : null;

        private static bool IsStripSupported(RstRaidType type, RstController controller, StripSizeEnum strip) =>
            type.SupportedStripSize.Contains(strip) && controller.SupportedStripSize.Contains(strip);

        private static uint MaxDisks(RstRaidType type, RstController controller) =>
            Math.Min(type.MaxDisks ?? controller.DisksPerArraySupported, controller.DisksPerArraySupported);

        private static bool IsFree(RstDisk disk) =>
            disk.DeviceType == DeviceTypeEnum.DT_HARD_DISK && disk.ArrayId == 0
            && disk.Usage == DiskUsageEnum.Data && disk.State == DiskStateEnum.Normal;

        /// <summary>How many disks' worth of per-disk space a volume's capacity holds. A redundant volume
        /// that lacks members keeps the capacity it has with all of them.</summary>
        private static ulong DataDisks(RstRaidType type, int memberCount)
        {
            var n = (ulong)(type.IsRedundant ? Math.Max(memberCount, (int)type.MinDisks) : memberCount);
            return type.SizeAlgorithm switch
            {
                RaidSizeAlgorithmEnum.Mirror => 1,
                RaidSizeAlgorithmEnum.Parity => n - 1,
                RaidSizeAlgorithmEnum.StripeOnMirrors => n / 2,
                _ => n,
            };
        }

        private static ulong Capacity(RstRaidType type, int memberCount, ulong perDisk) => DataDisks(type, memberCount) * perDisk;

        /// <summary>The per-disk bytes a volume of the given capacity needs (0 = all that is available),
        /// or 0 when it does not fit.</summary>
        private static ulong PerDiskFor(ulong size, RstRaidType type, int memberCount, ulong available)
        {
            if (size == 0)
                return available;
            var dataDisks = Math.Max(DataDisks(type, memberCount), 1UL);
            var perDisk = size / dataDisks + (size % dataDisks == 0 ? 0UL : 1UL);
            return perDisk <= available ? perDisk : 0;
        }

        private uint CheckName(string name, RstVolume self)
        {
            if (string.IsNullOrEmpty(name) || name.Length >= _maxNameLength || name.Contains('\\')
                || _state.Volumes.Any(v => v != self && v.Name == name))
            {
                return RstErrors.InvalidName;
            }
            return RstErrors.Success;
        }

        /// <summary>Finds distinct free disks on one controller (the given one unless 0).</summary>
        private uint TakeFreeDisks(IEnumerable<uint> ids, uint controllerId, out List<RstDisk> disks)
        {
            disks = new List<RstDisk>();
            foreach (var id in ids ?? Enumerable.Empty<uint>())
            {
                var disk = FindDisk(id);
                if (disk == null)
                    return RstErrors.UnknownId;
                if (disks.Contains(disk))
                    return RstErrors.InvalidRequest;
                if (!IsFree(disk))
                    return RstErrors.DiskNotFree;
                disks.Add(disk);
            }
            controllerId = controllerId != 0 ? controllerId : disks.FirstOrDefault()?.ControllerId ?? 0;
            return disks.All(d => d.ControllerId == controllerId) ? RstErrors.Success : RstErrors.InvalidRequest;
        }

        private static void JoinArray(IEnumerable<RstDisk> disks, RstArray array)
        {
            foreach (var disk in disks)
            {
                disk.ArrayId = array.Id;
                disk.HasPartition = false;
            }
        }

        private void AddVolume(string name, RstArray array, List<RstDisk> members, RstRaidType type, StripSizeEnum strip, ulong perDisk, bool hasPartition)
        {
            _state.Volumes.Add(new RstVolume
            {
                Id = _nextVolumeId++,
                ArrayId = array.Id,
                Name = name,
                PerDiskBytes = perDisk,
                State = VolumeStateEnum.Normal,
                RaidLevel = type.RaidLevel,
                StripSize = strip,
                CachePolicy = VolumeCachePolicyEnum.Off,
                IsInitialized = !type.IsRedundant,
                WindowsFlushingEnabled = true,
                PhysicalSectorSize = members.Max(d => d.PhysicalSectorSize),
                LogicalSectorSize = members.Max(d => d.LogicalSectorSize),
                DeviceNumber = _state.Volumes.Select(v => v.DeviceNumber ?? 0).DefaultIfEmpty(0u).Max() + 1,
                HasPartition = hasPartition,
            });
        }

        #endregion
    }
}
