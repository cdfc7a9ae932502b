/*
 * Receives a batch of RST events together with their sender.
 */
using System.Collections.Generic;
using RST.Event;

namespace RstInterfaces.ActivityManagement
{
    public interface IRstAnyEventHandler
    {
        void RstAnyEventHandler(object sender, IEnumerable<RstEvents> events);
    }
}
