using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using RST.Actions;

namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// Runs the requests to the RST service, one at a time.
    /// </summary>
    public interface IActionInvoker
    {
        IRstActions Actions { get; }

        bool CheckActionSupport(Expression<Action> action);

        bool CheckActionSupport(Expression action);

        Task InvokeAction(Func<uint> action);

        Task<bool> TryInvokeAction(Func<uint> action);
    }
}
