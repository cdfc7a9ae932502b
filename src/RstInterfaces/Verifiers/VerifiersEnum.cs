/*
 * Lists nineteen verifier keys, one per rule.
 */
namespace RstInterfaces.Verifiers
{
    /// <summary>
    /// The keys under which VerifiersModule registers the verifiers.
    /// </summary>
    public enum VerifiersEnum
    {
        /// <summary>
        /// Members take implicit values from zero in declaration order, so inserting or reordering
        /// entries renumbers every later member; names such as PinningAvaliableVerifier must be
        /// used as spelled.
        /// </summary>
        NameVerifier,
        MarkAsSpareVerifier,
        MarkAsAvailableVerifier,
        ControllerFeatureVerifier,
        DiskForRaidVerifier,
        MetadataVerifier,
        PinningAvaliableVerifier,
        DiskAddToArrayVerifier,
        ArrayDiskExpansionVerifier,
        DiskCompatibilityWithDisksSetVerifier,
        IncreaseVolumeSizeVerifier,
        ChangeRaidTypeVerifier,
        ArrayVolumeExpansionVerifier,
        RaidToArrayCompatibilityVerifier,
        RaidLevelMigrationVerifier,
        RAIDCreationVerifier,
        MarkVolumeAsNormalVerifier,
        DiskForVolumeRebuildVerifier,
        VolumeRebuildVerifier,
    }
}
