/*
 * Holds resource key names for IResourceFetcher.Fetch; each constant is built with nameof, so its
 * value is exactly its own identifier, and renaming a constant also changes the key string it
 * sends.
 */
namespace RstInterfaces.Utils
{
    public static class ResourceKeys
    {
        public const string RECEIVED_EVENT = nameof(RECEIVED_EVENT);
        public const string Delimiter_MyStorage_ZD = nameof(Delimiter_MyStorage_ZD);
        public const string Delimiter_MyStorage_ZH = nameof(Delimiter_MyStorage_ZH);
        public const string Disk_StatusState_N_A = nameof(Disk_StatusState_N_A);
        public const string InvalidNameEmptyError = nameof(InvalidNameEmptyError);
        public const string InvalidNameBackslashError = nameof(InvalidNameBackslashError);
        public const string InvalidNameTooLonError = nameof(InvalidNameTooLonError);
        public const string InvalidNameRepeatError = nameof(InvalidNameRepeatError);
    }
}
