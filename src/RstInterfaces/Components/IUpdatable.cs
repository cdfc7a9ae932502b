using System;

namespace RstInterfaces.Components
{
    /// <summary>
    /// A model that tells when its data has been updated.
    /// </summary>
    public interface IUpdatable
    {
        event EventHandler Updated;
    }
}
