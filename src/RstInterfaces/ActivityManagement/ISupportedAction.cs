namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// An action that the service may or may not support.
    /// </summary>
    public interface ISupportedAction
    {
        /// <summary>
        /// Getter only: callers cannot switch support on or off through this interface.
        /// </summary>
        bool IsSupported { get; }
    }
}
