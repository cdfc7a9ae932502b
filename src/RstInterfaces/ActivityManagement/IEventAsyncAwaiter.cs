using System.Threading.Tasks;
using RST.Event;

namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// Waits until the RST service raises the expected event, or the time runs out.
    /// </summary>
    public interface IEventAsyncAwaiter
    {
        Task<bool> WaitOnEvent(RstEvents expectedEvent, bool throwOnTimeout = true, uint secondsTimeout = 5);
    }
}
