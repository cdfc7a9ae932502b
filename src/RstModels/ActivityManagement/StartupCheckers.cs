/*
 * Declares an empty public class with no state or behavior.
 */
namespace RstModels.ActivityManagement
{
    public class StartupCheckers
    {
    }
}
