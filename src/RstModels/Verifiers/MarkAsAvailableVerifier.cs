/*
 * Allows a disk to be marked available only when it is currently a spare; any other usage fails
 * with the volume-operation-failed code.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using RstInterfaces.Components;
using RstInterfaces.Verifiers;
using RstInterfaces;
using System.Linq;
using RstInterfaces.Exceptions;
using RstUtils;
using static RST.Types.DiskUsageEnum;

namespace RstModels.Verifiers
{
    public class MarkAsAvailableVerifier : IVerifier<IDiskModel>
    {
        public bool HasError { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool Validate(IDiskModel param, out IEnumerable<ErrorCode> errors)
        {
            // Errors start empty and are replaced by the failure code only in the else branch. The
            // return value is the negation of HasError, so the two always agree.
            errors = Enumerable.Empty<ErrorCode>();
            if(param.Usage == Spare)
            {
                HasError = false;
            }
            else
            {
                errors = ErrorCode.VolumeOperationFailed.ForSingle();
                HasError = true;
            }
            return !HasError;
        }
    }
}
