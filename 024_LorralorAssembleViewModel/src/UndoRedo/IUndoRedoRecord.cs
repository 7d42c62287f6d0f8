/*
 * A named undo or redo step that runs when Execute is called.
 */
namespace Lorralor.Assemble.ViewModel.UndoRedo
{
    public interface IUndoRedoRecord
    {
        void Execute();
        string Name { get; }
    }
}
