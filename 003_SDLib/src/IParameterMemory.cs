/*
 * Declares a parameter memory, which exposes a single list of parameters.
 */
namespace SDLib
{
    public interface IParameterMemory : ISDObject
    {
        IParameterList Parameters { get; }
    }
}
