using System;
using System.Threading.Tasks;

namespace RstInterfaces.Exceptions
{
    /// <summary>
    /// Shows an error to the user; handed in by the app's view layer.
    /// </summary>
    public interface IExceptionHandler
    {
        /// <summary>
        /// ModelsCache awaits this before TryRefreshData returns false.
        /// </summary>
        Task Handle(Exception exception);

        string GetErrorMessage(ErrorCode errorCode);
    }
}
