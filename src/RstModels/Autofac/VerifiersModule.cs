/*
 * Registers every verifier type with Autofac, each keyed by a VerifiersEnum value and exposed as
 * IVerifier closed over the input it checks: a name string, a disk, a volume, an array, a
 * controller or a tuple of these. Several verifiers share the same service type (for example
 * IVerifier<IDiskModel>), so consumers resolve them by key, not by type alone. Tuple element names
 * such as (array, disk) do not change the tuple type, so these services match consumers that ask
 * for the unnamed tuple too.
 */
using Autofac;
using Autofac.Features.AttributeFilters;
using RstInterfaces.Verifiers;
using RstModels.Verifiers;

namespace RstModels.Autofac
{
    public class VerifiersModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<NameVerifier>().Keyed<IVerifier<string>>(VerifiersEnum.NameVerifier);
            // WithAttributeFiltering lets this type's constructor use Autofac's KeyFilter
            // attribute to receive other keyed services, such as other verifiers; registrations
            // without it resolve constructor parameters by type only.
            builder.RegisterType<MarkAsSpareVerifier>().WithAttributeFiltering().Keyed<IVerifier<RstInterfaces.Components.IDiskModel>>(VerifiersEnum.MarkAsSpareVerifier);
            builder.RegisterType<MarkAsAvailableVerifier>().Keyed<IVerifier<RstInterfaces.Components.IDiskModel>>(VerifiersEnum.MarkAsAvailableVerifier);
            builder.RegisterType<ControllerFeatureVerifier>().Keyed<IVerifier<(RST.Types.ControllerFeaturesEnum, uint)>>(VerifiersEnum.ControllerFeatureVerifier);
            builder.RegisterType<DiskForRaidVerifier>().WithAttributeFiltering().Keyed<IVerifier<RstInterfaces.Components.IDiskModel>>(VerifiersEnum.DiskForRaidVerifier);
            builder.RegisterType<ClearMetadataVerifier>().WithAttributeFiltering().Keyed<IVerifier<RstInterfaces.Components.IDiskModel>>(VerifiersEnum.MetadataVerifier);
            // This one is keyed under the non-generic IVerifier, so it takes no input value.
            builder.RegisterType<PinningAvaliableVerifier>().Keyed<IVerifier>(VerifiersEnum.PinningAvaliableVerifier);
            builder.RegisterType<DiskAddToArrayVerifier>().WithAttributeFiltering().Keyed<IVerifier<(RstInterfaces.Components.IArrayModel array, RstInterfaces.Components.IDiskModel disk)>>(VerifiersEnum.DiskAddToArrayVerifier);
            builder.RegisterType<ArrayDiskExpansionVerifier>().WithAttributeFiltering().Keyed<IVerifier<RstInterfaces.Components.IArrayModel>>(VerifiersEnum.ArrayDiskExpansionVerifier);
            builder.RegisterType<DiskCompatibilityWithDisksSetVerifier>().WithAttributeFiltering().Keyed<IVerifier<(RstInterfaces.Components.IDiskModel, System.Collections.Generic.IEnumerable<RstInterfaces.Components.IDiskModel>)>>(VerifiersEnum.DiskCompatibilityWithDisksSetVerifier);
            builder.RegisterType<IncreaseVolumeSizeVerifier>().Keyed<IVerifier<RstInterfaces.Components.IVolumeModel>>(VerifiersEnum.IncreaseVolumeSizeVerifier);
            builder.RegisterType<ChangeRaidTypeVerifier>().WithAttributeFiltering().Keyed<IVerifier<RstInterfaces.Components.IVolumeModel>>(VerifiersEnum.ChangeRaidTypeVerifier);
            builder.RegisterType<ArrayVolumeExpansionVerifier>().WithAttributeFiltering().Keyed<IVerifier<RstInterfaces.Components.IArrayModel>>(VerifiersEnum.ArrayVolumeExpansionVerifier);
            builder.RegisterType<RaidToArrayCompatibilityVerifier>().Keyed<IVerifier<(RstInterfaces.Components.IArrayModel,RST.Types.RaidLevelEnum)>>(VerifiersEnum.RaidToArrayCompatibilityVerifier);
            builder.RegisterType<RaidLevelMigrationVerifier>().WithAttributeFiltering().Keyed<IVerifier<(RstInterfaces.Components.IVolumeModel volume, RST.Types.RaidLevelEnum raidLevel)>>(VerifiersEnum.RaidLevelMigrationVerifier);
            builder.RegisterType<RAIDCreationVerifier>().Keyed<IVerifier<RstInterfaces.Components.IControllerModel>>(VerifiersEnum.RAIDCreationVerifier);
            // Unlike the others, this is registered under all its interfaces without a key, so it
            // is resolved by interface type.
            builder.RegisterType<RAIDDataVerifier>().AsImplementedInterfaces();
            builder.RegisterType<MarkVolumeAsNormalVerifier>().WithAttributeFiltering().Keyed<IVerifier<RstInterfaces.Components.IVolumeModel>>(VerifiersEnum.MarkVolumeAsNormalVerifier);
            builder.RegisterType<DiskForVolumeRebuildVerifier>().WithAttributeFiltering().Keyed<IVerifier<(RstInterfaces.Components.IDiskModel disk, RstInterfaces.Components.IVolumeModel volume)>>(VerifiersEnum.DiskForVolumeRebuildVerifier);
            builder.RegisterType<VolumeRebuildVerifier>().WithAttributeFiltering().Keyed<IVerifier<RstInterfaces.Components.IVolumeModel>>(VerifiersEnum.VolumeRebuildVerifier);
        }
    }
}
