namespace RstModels.ActivityManagement
{
    /// <summary>
    /// Registered by ActivityModule; nothing in this project names a check for it to run.
    /// </summary>
    public class StartupCheckers
    {
    }
}
