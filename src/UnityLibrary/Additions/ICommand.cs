/*
 * A command that runs through a single parameterless Execute call.
 */
namespace UnityLibrary.Additions
{
    public interface ICommand
    {
        void Execute();
    }
}
