namespace RstInterfaces.Utils
{
    /// <summary>
    /// Opens the system's notification settings; handed in by the app's view layer.
    /// </summary>
    public interface ISettingsOpener
    {
        /// <summary>
        /// Nothing is passed in; which settings page opens is left to the implementation.
        /// </summary>
        void OpenSettings();
    }
}
