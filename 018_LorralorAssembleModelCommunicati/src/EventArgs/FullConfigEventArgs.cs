/*
 * Passes a ConfigPack to event handlers; Item is read-only and may be null.
 */
using System;
namespace Lorralor.Assemble.Model.Communication.EventArgs
{
    public class FullConfigEventArgs : System.EventArgs
    {
        public FullConfigEventArgs(ConfigPack value)
        {
            Item = value;
        }
        public ConfigPack Item { get; }
    }
}
