/*
 * Carries one boolean as event data, fixed at construction since Flag has no setter.
 */
using System;
namespace Lorralor.Assemble.Model.Communication.EventArgs
{
    public class FlagEventArgs : System.EventArgs
    {
        public FlagEventArgs(bool value)
        {
            Flag = value;
        }
        public bool Flag { get; }
    }
}
