/*
 * Decides whether RAID can be managed and builds the RAID data model for it. Both methods query
 * the controller list again on each call. They look for a VSTOR controller whose id passes the
 * controller-feature verifier for RaidManagement. The key filter attribute picks which verifier
 * Autofac injects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Features.AttributeFilters;
using RstUtils.Verifiers;
using RstInterfaces.Verifiers;
using RstInterfaces.Components;
using RstInterfaces.RAID;
using RST.Types;

namespace RstModels.RAID
{
    public class RAIDModel : IRAIDModel
    {
        private Func<IEnumerable<IControllerModel>> _controllerModelsFunc;
        private Func<IControllerModel, IRAIDDataModel> _raidDMCreationFunc;
        private IVerifier<(ControllerFeaturesEnum, uint)> _controllerFeatureVerifier;

        public RAIDModel([KeyFilter(VerifiersEnum.ControllerFeatureVerifier)] IVerifier<(ControllerFeaturesEnum, uint)> controllerFeatureVerifier,
                          Func<IEnumerable<IControllerModel>> controllerModelsFunc,
                          Func<IControllerModel, IRAIDDataModel> raidDMCreationFunc)
        {
            _controllerFeatureVerifier = controllerFeatureVerifier;
            _raidDMCreationFunc = raidDMCreationFunc;
            _controllerModelsFunc = controllerModelsFunc;
        }

        public IRAIDDataModel GetRAIDDataModel()
        {
            // First throws InvalidOperationException when no controller matches, so
            // IsRAIDSupported is the check to make beforehand. Only the first matching controller
            // is used.
            var controller = _controllerModelsFunc()
                .First(x => x.ControllerType == ControllerTypeEnum.VSTOR &&
                _controllerFeatureVerifier.Validate((ControllerFeaturesEnum.RaidManagement, x.Id)));

            // The factory receives the chosen controller, and the data model keeps it as its
            // ControllerModel.
            return _raidDMCreationFunc.Invoke(controller);
        }

        public bool IsRAIDSupported()
        {
            return _controllerModelsFunc()
                .Any(x => x.ControllerType == ControllerTypeEnum.VSTOR &&
                _controllerFeatureVerifier.Validate((ControllerFeaturesEnum.RaidManagement, x.Id)));
        }
    }
}
