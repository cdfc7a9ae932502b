/*
 * Takes uint progress values, matching the signature of IPolling's ProgressEvent.
 */
namespace RstInterfaces.Base
{
    public interface IProgressEventHandler
    {
        void ProgressEventHandler(object sender, uint progress);
    }
}
