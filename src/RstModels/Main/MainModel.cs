/*
 * An empty IMainModel implementation that has no state or behaviour.
 */
using RstInterfaces.Main;

namespace RstModels.Main
{
    public class MainModel : IMainModel
    {
        public MainModel()
        {
        }
    }
}
