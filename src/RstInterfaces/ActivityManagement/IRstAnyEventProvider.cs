using System;
using System.Collections.Generic;
using RST.Event;

namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// Hands on the RST service's events once the models have been refreshed.
    /// </summary>
    public interface IRstAnyEventProvider
    {
        /// <summary>
        /// Several events can arrive in one batch, hence the enumerable.
        /// </summary>
        event EventHandler<IEnumerable<RstEvents>> RstAnyEvent;
    }
}
