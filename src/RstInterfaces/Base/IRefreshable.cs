/*
 * Its signature fits a plain EventHandler, so it can subscribe to Updated events directly.
 */
using System;

namespace RstInterfaces.Base
{
    public interface IRefreshable
    {
        void RefreshData(object sender, EventArgs args);
    }
}
