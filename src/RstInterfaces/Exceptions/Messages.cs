/*
 * Holds one constant message text about failing to create models from RST data.
 */
namespace RstInterfaces.Exceptions
{
    public static class Messages
    {
        public const string ModelsCacheCreatingError = "Creating the models from the RST data failed.";
    }
}
