using System;
using System.Threading;
using System.Threading.Tasks;

namespace RstUtils
{
    public static class PeriodicTask
    {
        /// <summary>
        /// Runs the action every period until the token is cancelled, then ends quietly.
        /// </summary>
        public static async Task Run(TimeSpan period, CancellationToken token, Action action)
        {
            while (!token.IsCancellationRequested)
            {
                action();
                try
                {
                    await Task.Delay(period, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }
        }
    }
}
