/*
 * Validate shortcuts that drop the list of error codes and return only the boolean result.
 */
using RstInterfaces.Verifiers;

namespace RstUtils.Verifiers
{
    public static class VerifierExtensions
    {
        public static bool Validate<T>(this IVerifier<T> verifier, T param)
        {
            return verifier.Validate(param, out _);
        }

        public static bool Validate(this IVerifier verifier)
        {
            return verifier.Validate(out _);
        }
    }
}
