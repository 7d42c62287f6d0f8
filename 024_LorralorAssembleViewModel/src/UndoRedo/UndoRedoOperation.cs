/*
 * Generic callback that receives the typed data an undo or redo step needs.
 */
namespace Lorralor.Assemble.ViewModel.UndoRedo
{
    public delegate void UndoRedoOperation<T>(T undoData);
}
