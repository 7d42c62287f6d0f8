/*
 * Lists four positions numbered 0 to 3, so an unset value means Top.
 */
namespace Lorralor.Assemble.View.Controls.DragDockPanel
{
    public enum MinimizedPositions
    {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3
    }
}
