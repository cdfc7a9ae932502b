// Stand-in for the Intel RST service library's actions (RST.Actions): each request returns 0 on
// success or the service's error number. ActionSignatureAttribute names the signature under which
// ISystemInfo.SupportedActions lists the request when the service supports it.
using System;
using System.Collections.Generic;
using RST.Types;

namespace RST.Actions
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ActionSignatureAttribute : Attribute
    {
        public ActionSignatureAttribute(string signature)
        {
            Signature = signature;
        }

        public string Signature { get; }

        public bool CheckSignature(string signature)
        {
            return string.Equals(Signature, signature, StringComparison.Ordinal);
        }
    }

    public interface IRstActions
    {
        [ActionSignature("VolumeCreateFromDisks(string,ulong,List<uint>,uint,RaidLevelEnum,StripSizeEnum)")]
        uint VolumeCreateFromDisks(string name, ulong size, List<uint> disks, uint preservedDisk, RaidLevelEnum raidLevel, StripSizeEnum stripSize);

        [ActionSignature("VolumeCreateFromArray(string,ulong,uint,RaidLevelEnum,StripSizeEnum)")]
        uint VolumeCreateFromArray(string name, ulong size, uint arrayId, RaidLevelEnum raidLevel, StripSizeEnum stripSize);

        [ActionSignature("ArrayAddDisksToArray(uint,List<uint>)")]
        uint ArrayAddDisksToArray(uint arrayId, List<uint> disks);

        [ActionSignature("VolumeDelete(uint)")]
        uint VolumeDelete(uint volumeId);

        [ActionSignature("VolumeRename(uint,string)")]
        uint VolumeRename(uint volumeId, string name);

        [ActionSignature("VolumeInitialize(uint)")]
        uint VolumeInitialize(uint volumeId);

        [ActionSignature("VolumeVerify(uint,bool)")]
        uint VolumeVerify(uint volumeId, bool repair);

        [ActionSignature("VolumeCancelVerify(uint)")]
        uint VolumeCancelVerify(uint volumeId);

        [ActionSignature("VolumeExpand(uint,ulong)")]
        uint VolumeExpand(uint volumeId, ulong newSize);

        [ActionSignature("VolumeMarkAsNormal(uint)")]
        uint VolumeMarkAsNormal(uint volumeId);

        [ActionSignature("VolumeSetCachePolicy(uint,VolumeCachePolicyEnum)")]
        uint VolumeSetCachePolicy(uint volumeId, VolumeCachePolicyEnum policy);

        [ActionSignature("VolumeSetCacheBufferFlushSetting(uint,bool)")]
        uint VolumeSetCacheBufferFlushSetting(uint volumeId, bool enable);

        [ActionSignature("VolumeRaidLevelModify(uint,StripSizeEnum,RaidLevelEnum,ulong,List<uint>)")]
        uint VolumeRaidLevelModify(uint volumeId, StripSizeEnum stripSize, RaidLevelEnum raidLevel, ulong newSize, List<uint> disks);

        [ActionSignature("VolumeRebuild(uint,uint)")]
        uint VolumeRebuild(uint volumeId, uint diskId);

        [ActionSignature("MarkAsSpare(uint)")]
        uint MarkAsSpare(uint diskId);

        [ActionSignature("MarkAsAvailable(uint)")]
        uint MarkAsAvailable(uint diskId);

        [ActionSignature("ClearMetadata(uint)")]
        uint ClearMetadata(uint diskId);

        [ActionSignature("DiskResetSmartEvent(uint)")]
        uint DiskResetSmartEvent(uint diskId);

        [ActionSignature("DiskIntelHdSubClassCodeSwitch(uint)")]
        uint DiskIntelHdSubClassCodeSwitch(uint diskId);

        [ActionSignature("RebuildOnHotInsertSetState(uint,bool)")]
        uint RebuildOnHotInsertSetState(uint controllerId, bool enable);

        [ActionSignature("SetLpmStatus(bool)")]
        uint SetLpmStatus(bool enable);

        [ActionSignature("EnableOptane(uint,uint)")]
        uint EnableOptane(uint slowDisk, uint fastDisk);

        [ActionSignature("DisableOptane()")]
        uint DisableOptane();

        [ActionSignature("InitiateReboot()")]
        uint InitiateReboot();
    }
}
