using System.Threading.Tasks;

namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// An action without arguments.
    /// </summary>
    public interface IAction : ISupportedAction
    {
        Task<bool> InvokeAsync();
    }

    /// <summary>
    /// An action on the given arguments.
    /// </summary>
    public interface IAction<T> : ISupportedAction
    {
        /// <summary>
        /// Resolves to false instead of throwing when an argument is null or the service call
        /// fails.
        /// </summary>
        Task<bool> InvokeAsyc(T args);
    }
}
