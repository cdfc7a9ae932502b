namespace RstInterfaces.Exceptions
{
    /// <summary>
    /// The error codes of the app; a code the RST service returns is read as one of these.
    /// </summary>
    public enum ErrorCode : uint
    {
        SUCCESS = 0,
        General,
        Unexpected,
        Undefined,
        HSA_MUTLIPLE_ACTIONS_NOT_SUPPORTED,
        InvalidOperation,
        InvalidRstSetup,
        InsufficientDiskSpace,
        VolumeOperationFailed,
        VolNameWrongFormatEmpty,
        VolNameWrongFormatBackslashUsed,
        VolNameWrongFormatToLong,
        VolNameWrongFormatAlreadyExists,
        OptaneFastDiskIdNullCode,
        OptaneDataDriveIdNullCode,
        OptaneIncorrectStatusForEnabling,
        OptanePreparationFailedCode,
        OptanePreparationDisablingFailedCode,
        OptaneHangedCode,
        OptaneCheckStatusFailedCode,
        E_INVALIDARG = 0x80070057,
    }
}
