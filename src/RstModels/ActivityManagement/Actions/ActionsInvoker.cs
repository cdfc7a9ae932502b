/*
 * Serialises device actions so that only one runs at a time, and maps each action's uint result or
 * failure to an ErrorCode exception. It also decides whether an action is supported by comparing
 * the ActionSignatureAttribute on the action's target method with the signatures reported by the
 * first system model. InvokeAction sets the busy flag under a lock and raises StatusChange. It
 * runs the action on the thread pool, then clears the flag and raises StatusChange again before
 * checking the result. TryInvokeAction wraps InvokeAction, passes any exception to the exception
 * handler and reports success as a bool.
 */
using RST.Actions;
using RST.Event;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class ActionsInvoker : IActionInvoker, IActionsStatus
    {
        #region Private Fields

        /// <summary>
        /// Set under _lockObj when a call starts, and cleared through the IsBusy setter in
        /// ChangeBusyState once the action ends, whatever the outcome.
        /// </summary>
        private bool _isBusy;

        /// <summary>
        /// Guards the check and set of _isBusy, so two calls that race cannot both pass the busy
        /// check.
        /// </summary>
        private object _lockObj;

        /// <summary>
        /// Invoked again on every support check. Only the first system model it yields is used.
        /// </summary>
        private Func<IEnumerable<ISystemInfoModel>> _systemModelFunc;

        private IExceptionRaiser<HsaExceptionBase> _exceptionRaiser;

        private IExceptionHandler _exceptionHandler;

        #endregion

        #region Ctor

        public ActionsInvoker(IExceptionRaiser<HsaExceptionBase> exceptionRaiser, IExceptionHandler exceptionHandler,
            IRstActions actions, Func<IEnumerable<ISystemInfoModel>> systemModelFunc)
        {
            _lockObj = new object();
            _exceptionHandler = exceptionHandler;
            _systemModelFunc = systemModelFunc;
            _exceptionRaiser = exceptionRaiser;
            Actions = actions;
        }

        #endregion

        #region Events

        public event EventHandler StatusChange;

        #endregion

        #region Public Propierties

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            private set
            {
                _isBusy = value;
            }
        }

        public IRstActions Actions { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Support needs three things: the lambda body is a method call, that method's first custom
        /// attribute is an ActionSignatureAttribute, and a system model exists. The answer is then
        /// the ContainsUnique test of the attribute's CheckSignature over the model's
        /// SupportedActionsSignatures. Every other case returns false.
        /// </summary>
        public bool CheckActionSupport(System.Linq.Expressions.Expression<Action> action)
        {
            var data = action.Body as System.Linq.Expressions.MethodCallExpression;
            if (null == data)
            {
                return false;
            }

            var attributes = data.Method.GetCustomAttributes(false);
            var systemInfo = GetSystemModelInfo();

            if (attributes.FirstOrDefault() is ActionSignatureAttribute actionSignature && systemInfo != null)
            {
                return systemInfo.SupportedActionsSignatures.ContainsUnique(x => actionSignature.CheckSignature(x));
            }

            return false;
        }

        /// <summary>
        /// Same test as the overload above, but for an expression that is already the method call
        /// itself, such as the body that SupportedAction stores.
        /// </summary>
        public bool CheckActionSupport(System.Linq.Expressions.Expression action)
        {
            var data = action as System.Linq.Expressions.MethodCallExpression;
            if (null == data)
            {
                return false;
            }

            var attributes = data.Method.GetCustomAttributes(false);
            var systemInfo = GetSystemModelInfo();

            if (attributes.FirstOrDefault() is ActionSignatureAttribute actionSignature && systemInfo != null)
            {
                return systemInfo.SupportedActionsSignatures.ContainsUnique(x => actionSignature.CheckSignature(x));
            }

            return false;
        }

        public async Task InvokeAction(Func<uint> action)
        {
            // A second call that arrives while busy throws here, before the try block. Its finally
            // therefore never clears the flag that the running call still owns.
            lock(_lockObj)
            {
                if(_isBusy)
                {
                    throw _exceptionRaiser.ThrowException(ErrorCode.HSA_MUTLIPLE_ACTIONS_NOT_SUPPORTED);
                }

                _isBusy = true;
            }

            // Listeners see the busy state here. ChangeBusyState raises the matching event when
            // the flag is cleared.
            StatusChange?.Invoke(this, new EventArgs());

            var result = 0u;

            try
            {
                result = await Task.Run(action);
            }
            catch(RstDataExceptionBase e)
            {
                // A data-layer failure keeps its own numeric error code, converted to an
                // ErrorCode, with the original exception attached as the inner exception.
                var errorCode = CastResultToErrorCode(e.ErrorCode);
                throw _exceptionRaiser.ThrowException(errorCode, "", e);
            }
            catch(Exception e)
            {
                // Any other exception becomes ErrorCode.Unexpected, with the original attached.
                throw _exceptionRaiser.ThrowException(ErrorCode.Unexpected, "", e);
            }
            finally
            {
                // Busy is cleared before the result is examined, so the invoker is free again even
                // when the result check below throws.
                ChangeBusyState(false);
            }

            var castedResultError = CastResultToErrorCode(result);

            // Any result that does not map to SUCCESS is raised as an exception carrying that
            // code.
            if (castedResultError != ErrorCode.SUCCESS)
            {
                throw _exceptionRaiser.ThrowException(castedResultError);
            }
        }

        /// <summary>
        /// Turns InvokeAction's exceptions into a false return after the exception handler has
        /// processed them, including the busy rejection. Callers only branch on the bool.
        /// </summary>
        public async Task<bool> TryInvokeAction(Func<uint> action)
        {
            try
            {
                await InvokeAction(action);

                return true;
            }
            catch (Exception exception)
            {
                await _exceptionHandler.Handle(exception);

                return false;
            }
        }

        #endregion
        #region Private Methods

        private ErrorCode CastResultToErrorCode(uint result)
        {
            try
            {
                // Enum.ToObject converts the number without checking that it names a defined
                // member. A result with no named ErrorCode is therefore passed on as that raw
                // value.
                return (ErrorCode)Enum.ToObject(typeof(ErrorCode), result);
            }
            catch
            {
                return ErrorCode.HSA_MUTLIPLE_ACTIONS_NOT_SUPPORTED;
            }
        }

        private void ChangeBusyState(bool isBusy)
        {
            IsBusy = isBusy;

            StatusChange?.Invoke(this, new EventArgs());
        }

        private ISystemInfoModel GetSystemModelInfo()
        {
            // Yields null when the source is empty, which makes both CheckActionSupport overloads
            // return false.
            return _systemModelFunc.Invoke().FirstOrDefault();
        }

        #endregion
    }
}
