/*
 * Copies the id, array id and optional migration progress from a protocol volatile-volume record
 * into read-only properties at construction, so later changes to the record are not seen.
 */
using Protocol = RST.Types;
using RstInterfaces.Components;

namespace RstModels.Components
{
    ///<inheritdoc/>
    public class VolumeVolatileModel : IVolumeVolatileModel 
    {
        ///<inheritdoc/>
        public VolumeVolatileModel(Protocol.IVolumeVolatile data)
        {
            Id = data.Id;
            Progress = data.MigrationProgress;
            ArrayId = data.ArrayId;
        }
        ///<inheritdoc/>
        public uint Id { get; }

        ///<inheritdoc/>
        public uint? Progress { get; }

        ///<inheritdoc/>
        public uint ArrayId { get; }
    }
}
