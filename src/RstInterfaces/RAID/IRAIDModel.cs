namespace RstInterfaces.RAID
{
    /// <summary>
    /// The start of the RAID volume creation.
    /// </summary>
    public interface IRAIDModel
    {
        IRAIDDataModel GetRAIDDataModel();

        bool IsRAIDSupported();
    }
}
