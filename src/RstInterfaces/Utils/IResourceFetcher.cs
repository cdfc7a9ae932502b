namespace RstInterfaces.Utils
{
    /// <summary>
    /// Gives the text of a resource key; handed in by the app's view layer.
    /// </summary>
    public interface IResourceFetcher
    {
        string Fetch(string key);
    }
}
