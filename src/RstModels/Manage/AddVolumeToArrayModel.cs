/*
 * Supports adding a volume to one existing array. It proposes a free default name, checks names
 * the user enters, lists the RAID levels accepted by both the array's controller and the array,
 * and performs the addition through the array actions. Three keyed verifiers do the checking:
 * name, array expandability and RAID compatibility. CanVolumeBeAdded runs all of them, while
 * AddVolumeToArray checks only that a level and a non-null name are present before invoking the
 * action.
 */
using Autofac.Features.AttributeFilters;
using RstInterfaces;
using RstInterfaces.Components;
using RstInterfaces.Manage;
using RstInterfaces.Verifiers;
using RstUtils;
using RstUtils.Verifiers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RST.Types;
using RstInterfaces.ActivityManagement;

namespace RstModels.Manage
{
    public class AddVolumeToArrayModel : IAddVolumeToArrayModel
    {
        /// <summary>
        /// The number is zero-padded to four digits, so 7 becomes volume_0007.
        /// </summary>
        private const string VolumeNameFormat = "volume_{0:D4}";

        private readonly IArrayModel _arrayModel;
        private readonly IArrayActions _arrayActions;
        private readonly IVerifier<(IArrayModel, RaidLevelEnum)> _raidToArrayVerifier;
        private readonly IVerifier<IArrayModel> _arrayVolumeExpansionVerfier;
        private readonly IVerifier<string> _nameVerifier;
        private readonly Func<IEnumerable<IControllerModel>> _controllerModelsFunc;

        public AddVolumeToArrayModel(IArrayModel arrayModel, IArrayActions arrayActions,
	        [KeyFilter(VerifiersEnum.ArrayVolumeExpansionVerifier)]
			IVerifier<IArrayModel> arrayVolumeExpansionVerfier,
	        [KeyFilter(VerifiersEnum.RaidToArrayCompatibilityVerifier)]
	        IVerifier<(IArrayModel, RaidLevelEnum)> raidToArrayVerifier,
	        [KeyFilter(VerifiersEnum.NameVerifier)] 
			IVerifier<string> nameVerifier,
	        Func<IEnumerable<IControllerModel>> controllerModelsFunc)
        {
	        // Every dependency is checked up front, so the other members use the fields without
	        // null checks.
	        arrayModel.ThrowOnNull(nameof(arrayModel));
	        arrayActions.ThrowOnNull(nameof(arrayActions));
	        arrayVolumeExpansionVerfier.ThrowOnNull(nameof(arrayVolumeExpansionVerfier));
	        raidToArrayVerifier.ThrowOnNull(nameof(raidToArrayVerifier));
	        nameVerifier.ThrowOnNull(nameof(nameVerifier));
	        controllerModelsFunc.ThrowOnNull(nameof(controllerModelsFunc));
	        _arrayModel = arrayModel;
	        _arrayActions = arrayActions;
			_arrayVolumeExpansionVerfier = arrayVolumeExpansionVerfier;
	        _raidToArrayVerifier = raidToArrayVerifier;
	        _nameVerifier = nameVerifier;
	        _controllerModelsFunc = controllerModelsFunc;
		}


        public string ArrayName => _arrayModel.Name;

		public string GetVolumeDefaultName()
		{
			var res = string.Empty;
			uint postfixNr = 0;
			// Candidates are tried in order from volume_0000 upward until the name verifier
			// accepts one. If it rejects 0000 and 0001, the third pass returns volume_0002.
			do
			{
				res = string.Format(VolumeNameFormat, postfixNr++);

			} while (!_nameVerifier.Validate(res));
			return res;
		}

	    public (bool isVerified, string errorMessage) CheckVolumeName(string name)
	    {
		    var isVerified = _nameVerifier.Validate(name);
		    // A null or empty verifier message is returned as an empty string.
		    var verificationMessage = string.IsNullOrEmpty(_nameVerifier.ErrorMessage) ? string.Empty : _nameVerifier.ErrorMessage;
		    return (isVerified, verificationMessage);
	    }

		public IEnumerable<RaidLevelEnum> GetSupportedRaidLevels()
	    {
			// Starts from the controller's list, then keeps only the levels the
			// array-compatibility verifier accepts.
			var controllerSupportedRaids = GetRaidLevelsForArrayController();
		    return GetRaidLevelsForArray(controllerSupportedRaids);
	    }

	    public async Task<bool> AddVolumeToArray(RaidLevelEnum? raidLevel, string name)
	    {
			// Short-circuiting means the action is never invoked without a level and a name. The
			// verifiers are not run again here.
			return raidLevel.HasValue && name.IsNotNull()
			       && await _arrayActions.AddVolumeToArrayAction.InvokeAsyc((_arrayModel, raidLevel.Value, name));
		    
	    }

	    public bool CanVolumeBeAdded(RaidLevelEnum? raidLevel, string name) => 
		    raidLevel is null || !name.IsNotNull()
			? false
			: _arrayActions.AddVolumeToArrayAction.IsSupported
		    && _arrayVolumeExpansionVerfier.Validate(_arrayModel)
			&& _raidToArrayVerifier.Validate((_arrayModel, raidLevel.Value))
			&& _nameVerifier.Validate(name);

	    private IEnumerable<RaidLevelEnum> GetRaidLevelsForArray(IEnumerable<RaidLevelEnum> controllerSupportedRaids)
	    {
		    // Where is lazy, so the verifier runs again each time the result is enumerated.
		    return controllerSupportedRaids.Where(x => _raidToArrayVerifier.Validate((_arrayModel, x)));
	    }

	    private IEnumerable<RaidLevelEnum> GetRaidLevelsForArrayController()
	    {
		    var controllers = _controllerModelsFunc.Invoke();
			// This picks the controller whose Id equals the array's ControllerId. A null list, no
			// match or a null level list all yield an empty sequence rather than null.
			var controller = controllers?.Where(x => x.Id == _arrayModel.ControllerId).FirstOrDefault();
		    if (controller.IsNotNull())
		    {
			    var res = controller.GetControllerSupportedRaidLevels();
				return res.IsNotNull() ? res : Enumerable.Empty<RaidLevelEnum>();
			}
			return Enumerable.Empty<RaidLevelEnum>();
	    }
    }
}
