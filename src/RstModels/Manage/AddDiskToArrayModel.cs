/*
 * Offers the data and checks behind adding disks to one existing array, then runs the add action.
 * Candidate disks come from a supplied function and are filtered by a disk-to-array verifier. A
 * second verifier judges a disk against the disks picked so far, and a third, together with the
 * action's support flag, decides whether expansion is possible at all. The chosen disks go to the
 * add action paired with the array model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autofac.Features.AttributeFilters;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstInterfaces.Manage;
using RstInterfaces.Verifiers;
using RstUtils;
using RstUtils.Verifiers;

namespace RstModels.Manage
{
    public class AddDiskToArrayModel : IAddDiskToArrayModel
    {
        private readonly IArrayModel _model;
        private readonly IArrayActions _actions;
        private readonly IVerifier<(IArrayModel, IDiskModel)> _diskToArrayVerifier;
        private readonly IVerifier<(IDiskModel, IEnumerable<IDiskModel>)> _diskCollectionVerifier;
        private readonly IVerifier<IArrayModel> _arrayDiskExpansionVerifier;
        private readonly Func<IEnumerable<IDiskModel>> _diskModelsFunc;

        public AddDiskToArrayModel(IArrayModel model, IArrayActions actions, 
                                            [KeyFilter(VerifiersEnum.DiskAddToArrayVerifier)] IVerifier<(IArrayModel, IDiskModel)> diskToArrayVerifier,
                                            [KeyFilter(VerifiersEnum.DiskCompatibilityWithDisksSetVerifier)] IVerifier<(IDiskModel, IEnumerable<IDiskModel>)> diskCollectionVerifier,
                                            [KeyFilter(VerifiersEnum.ArrayDiskExpansionVerifier)] IVerifier<IArrayModel> arrayDiskExpansionVerifier,
                                            Func<IEnumerable<IDiskModel>> diskModelsFunc)
        {
            // Every dependency is checked here, so later members use the fields without null
            // checks.
            model.ThrowOnNull(nameof(model));
            actions.ThrowOnNull(nameof(actions));
            diskToArrayVerifier.ThrowOnNull(nameof(diskToArrayVerifier));
            diskCollectionVerifier.ThrowOnNull(nameof(diskCollectionVerifier));
            arrayDiskExpansionVerifier.ThrowOnNull(nameof(arrayDiskExpansionVerifier));
            diskModelsFunc.ThrowOnNull(nameof(diskModelsFunc));

            _model = model;
            _actions = actions;
            _diskToArrayVerifier = diskToArrayVerifier;
            _diskCollectionVerifier = diskCollectionVerifier;
            _arrayDiskExpansionVerifier = arrayDiskExpansionVerifier;
            _diskModelsFunc = diskModelsFunc;
        }

        public string ArrayName => _model.Name;

        public IEnumerable<IDiskModel> GetModelDisks() => _model.Disks;

        public IEnumerable<IDiskModel> GetAvailableDisks()
        {
            // A null result from the disk function gives an empty sequence. The Where is deferred,
            // so the verifier runs against each disk, paired with this array, only when the caller
            // enumerates.
            return _diskModelsFunc()?.Where(x => _diskToArrayVerifier.Validate((_model, x))) ?? Enumerable.Empty<IDiskModel>();
        }

        public bool CheckDiskValidForSelectedDisks(IDiskModel checkedDisk, IEnumerable<IDiskModel> selectedDisks)
        {
            return _diskCollectionVerifier.Validate((checkedDisk, selectedDisks));
        }

        /// <summary>
        /// IsSupported is tested first and short-circuits, so the expansion verifier runs only when
        /// the action is supported.
        /// </summary>
        public bool CanAddDisksToArray() => _actions.AddDiskToArrayAction.IsSupported && _arrayDiskExpansionVerifier.Validate(_model);

        public async Task<bool> AddDisksToArray(IEnumerable<IDiskModel> selectedDisks)
        {
             return await _actions.AddDiskToArrayAction.InvokeAsyc((_model, selectedDisks));
        }

        /// <summary>
        /// Keeps the selected disks whose Id is not already in the array, comparing by Id rather
        /// than by reference. For example, selected Ids {1, 2, 3} with array Ids {2} give {1, 3}.
        /// The array's disks are read again for each selected disk.
        /// </summary>
        public IEnumerable<IDiskModel> DistinctModelDisks(IEnumerable<IDiskModel> selectedDisks) =>
            selectedDisks.Where(x => !GetModelDisks().ContainsAny(y => x.Id == y.Id));
    }
}
