/*
 * Checks a proposed volume name against four independent rules: not empty, no backslash, fewer
 * than 16 characters and not equal to an existing volume name. Each failed rule adds its own error
 * code and a localized message line, so one name can yield several errors. HasError and
 * ErrorMessage raise property-change notifications, which lets a bound view react to each
 * validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Utils;
using RstInterfaces.Verifiers;
using RstUtils;

namespace RstModels.Verifiers
{
    /// <summary>
    /// Rule: not empty, shorter than 16 chars, no backslash, not used by another volume
    /// </summary>
    public class NameVerifier : NotifyPropertyChanged, IVerifier<string>
    {
        /// <summary>
        /// A name of 16 characters or more fails, so 15 is the longest accepted length.
        /// </summary>
        private const uint _maxVolumeNameLength = 16;

        private bool _hasError;
        private IEnumerable<string> _volumeNames;
        private string _errorMessage = string.Empty;
        private IResourceFetcher _resourceFetcher;

        /// <summary>
        /// With this constructor no resource fetcher is set, so each failed rule appends only an
        /// empty line to the message.
        /// </summary>
        public NameVerifier()
        {
            _volumeNames = Enumerable.Empty<string>();
        }

        public NameVerifier(IEnumerable<IVolumeModel> volumes, IResourceFetcher resourceFetcher)
        {
            // Select is deferred, so the existing names are read from the volumes sequence each
            // time Validate runs.
            _volumeNames = volumes.Select((x) => x.Name);
            _resourceFetcher = resourceFetcher;
        }

        public bool HasError
        {
            set
            {
                // Raises the notification only when the value actually changes.
                if (_hasError != value)
                {
                    _hasError = value;
                    OnPropertyChanged(nameof(HasError));
                }
            }

            get
            {
                return _hasError;
            }
        }

        public string ErrorMessage
        {
            set
            {
                if (_errorMessage != value)
                {
                    _errorMessage = value;
                    OnPropertyChanged(nameof(ErrorMessage));
                }
            }

            get
            {
                return _errorMessage;
            }
        }

        public bool Validate(string name, out IEnumerable<ErrorCode> errors)
        {
            errors = Enumerable.Empty<ErrorCode>();
            // Resetting first clears any error from the previous call, raising a change
            // notification if an error had been set.
            HasError = false;
            ErrorMessage = string.Empty;
            var sb = new StringBuilder();

            // A null name is not caught here, and name.Contains below throws on it, so callers
            // must pass a non-null string.
            if (name == string.Empty)
            {
                HasError = true;
                errors = errors.Concat(ErrorCode.VolNameWrongFormatEmpty.ForSingle());
                sb.AppendLine(_resourceFetcher?.Fetch(ResourceKeys.InvalidNameEmptyError));
            }
            if (name.Contains(@"\"))
            {
                HasError = true;
                errors = errors.Concat(ErrorCode.VolNameWrongFormatBackslashUsed.ForSingle());
                sb.AppendLine(_resourceFetcher?.Fetch(ResourceKeys.InvalidNameBackslashError));
            }
            // Example: a 20-character name that contains a backslash collects both the backslash
            // code and the too-long code, plus two message lines.
            if (name.Length >= _maxVolumeNameLength)
            {
                HasError = true;
                errors = errors.Concat(ErrorCode.VolNameWrongFormatToLong.ForSingle());
                sb.AppendLine(_resourceFetcher?.Fetch(ResourceKeys.InvalidNameTooLonError));
            }
            // Uses default string equality, so the comparison is case-sensitive.
            if (_volumeNames.Contains(name))
            {
                HasError = true;
                errors = errors.Concat(ErrorCode.VolNameWrongFormatAlreadyExists.ForSingle());
                sb.AppendLine(_resourceFetcher?.Fetch(ResourceKeys.InvalidNameRepeatError));
            }

            ErrorMessage = sb.ToString();
            return !HasError;
        }
    }
}
