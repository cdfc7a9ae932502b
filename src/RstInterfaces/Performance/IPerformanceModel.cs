/*
 * Reads the LPM status; setting it is async and returns a bool.
 */
using System.Threading.Tasks;

namespace RstInterfaces.Performance
{
    public interface IPerformanceModel
    {
        bool IsLPMOn { get; }

        Task<bool> SetLPMStatus(bool status);
    }
}
