/*
 * Pairs a function block Guid with a MessageItem as event data; both are read-only after
 * construction.
 */
using System;
namespace Lorralor.Assemble.Model.Communication.EventArgs
{
    public class MessageEventArgs : System.EventArgs
    {
        public MessageEventArgs(Guid functionBlock, MessageItem item)
        {
            FunctionBlock = functionBlock;
            Item = item;
        }
        public Guid FunctionBlock { get; }
        public MessageItem Item { get; }
    }
}
