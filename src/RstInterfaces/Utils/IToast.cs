namespace RstInterfaces.Utils
{
    /// <summary>
    /// Shows a notification; handed in by the app's view layer.
    /// </summary>
    public interface IToast
    {
        void SendInfo(string title, string message);

        bool IsEnabled();
    }
}
