using System.Collections.Generic;
using RstInterfaces.Exceptions;

namespace RstInterfaces.Verifiers
{
    /// <summary>
    /// Checks a rule that needs no argument.
    /// </summary>
    public interface IVerifier
    {
        bool HasError { get; }

        string ErrorMessage { get; }

        bool Validate(out IEnumerable<ErrorCode> errors);
    }

    /// <summary>
    /// Checks a rule on the given argument.
    /// </summary>
    public interface IVerifier<T>
    {
        bool HasError { get; }

        string ErrorMessage { get; }

        bool Validate(T param, out IEnumerable<ErrorCode> errors);
    }
}
