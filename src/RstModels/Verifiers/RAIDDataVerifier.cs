/*
 * Checks that a RAID creation data model has every required value filled in: volume size, maximum
 * size, name, strip size, RAID level and at least one selected disk.
 */
using RstInterfaces.Exceptions;
using RstInterfaces.RAID;
using RstInterfaces.Verifiers;
using RstUtils;
using System.Collections.Generic;
using System.Linq;

namespace RstModels.Verifiers
{
    public class RAIDDataVerifier : IVerifier<IRAIDDataModel>
    {
        public bool HasError { get; private set; }

        public string ErrorMessage { get { return string.Empty; } }

        public bool Validate(IRAIDDataModel param, out IEnumerable<ErrorCode> errors)
        {
            // Only presence is tested. Errors stay empty even on failure, so callers learn the
            // outcome only from the return value and HasError.
            HasError = true;

            errors = Enumerable.Empty<ErrorCode>();

            if (param != null &&
                param.VolumeSize.HasValue &&
                param.MaxVolumeSize.HasValue &&
                param.VolumeName != null &&
                param.StripSize.HasValue &&
                param.SelectedDisks != null &&
                param.SelectedDisks.Count() > 0 &&
                param.RaidLevel.HasValue)
            {
                HasError = false;
            }
            else
            {
                HasError = true;
            }

            return !HasError;
        }
    }
}
