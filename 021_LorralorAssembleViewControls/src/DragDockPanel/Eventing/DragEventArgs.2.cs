/*
 * Declares a delegate type for handlers that receive a sender and DragEventArgs.
 */
namespace Lorralor.Assemble.View.Controls.DragDockPanel.Eventing
{
    public delegate void DragEventHander(object sender, DragEventArgs args);
}
