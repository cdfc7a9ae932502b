namespace RstInterfaces.Components
{
    /// <summary>
    /// What changed in the Optane status.
    /// </summary>
    public interface IOptaneStatusChangedEventArgs
    {
        /// <summary>
        /// Both the old and the new status are given, so handlers can react to the transition
        /// itself.
        /// </summary>
        OptaneStatusEnum NewStatus { get; }
        OptaneStatusEnum OldStatus { get; }
        uint Progress { get; }
        bool IsProcessInProgress { get; }
        bool IsProcessIndeterminate { get; }
    }
}
