/*
 * An interface with no members, usable only as a type to register or resolve.
 */
namespace RstInterfaces.Main
{
    public interface IMainModel
    {
    }
}
