namespace RstModels.Verifiers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RST.Types;
    using RstInterfaces.Components;
    using RstInterfaces.Exceptions;
    using RstInterfaces.Verifiers;
    using RstUtils;

    /// <summary>
    /// Verifie if feature is supported on controller.
    /// </summary>
    /// <seealso cref="System.ValueTuple{ControllerFeaturesEnum, UInt32}" />
    public class ControllerFeatureVerifier : IVerifier<(ControllerFeaturesEnum, uint)>
    {
        #region Private fields

        private bool _hasError;
        private string _errorMessage;

        private Func<IEnumerable<IControllerModel>> _controllerModelsFunc;
        #endregion Private fields

        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ControllerFeatureVerifier"/> class.
        /// </summary>
        /// <param name="controllerModelsFunc">The controller models function.</param>
        public ControllerFeatureVerifier(Func<IEnumerable<IControllerModel>> controllerModelsFunc)
        {
            _controllerModelsFunc = controllerModelsFunc;
        }

        #endregion Public Constructor

        #region IVerifier implementation

        /// <summary>
        /// Gets a value indicating whether this instance has error.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has error; otherwise, <c>false</c>.
        /// </value>
        public bool HasError
        {
            get { return _hasError; }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        /// <summary>
        /// Validates the specified verification parameters.
        /// </summary>
        /// <param name="param">The verification parameters (ControllerFeatures,ControllerId).</param>
        /// <param name="errors">Error codes if any.</param>
        /// <returns><c>true</c> if supports
        /// <c>false</c> if not.</returns>
        public bool Validate((ControllerFeaturesEnum, uint) param, out IEnumerable<ErrorCode> errors)
        {
            // The errors stay empty whenever the feature is supported.
            errors = Enumerable.Empty<ErrorCode>();
            // The function is invoked on every call, so the current controller list is used. If
            // several controllers share the Id, only the first one is checked.
            var controller = _controllerModelsFunc?.Invoke().Where(x => x.Id == param.Item2).FirstOrDefault();

            // A missing controller, whether no Id matched or no function was supplied, counts as
            // unsupported; the null check must come first so IsFeatureSupported is never called on
            // null.
            _hasError = controller == null ||!controller.IsFeatureSupported(param.Item1);
            if (_hasError)
            {
                errors = ErrorCode.InvalidOperation.ForSingle();
            }

            // HasError keeps this result until the next Validate call.
            return !HasError;
        }

        #endregion IVerifier implementation
    }
}
