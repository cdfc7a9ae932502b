/*
 * Two tebibytes in bytes: 2^41 = 2,199,023,255,552.
 */
namespace RstModels
{
    public static class RstModelsConstants
    {
        public const ulong TwoTiB = 2UL * 1024 * 1024 * 1024 * 1024;
    }
}
