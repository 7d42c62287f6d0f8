/*
 * Carries an untyped object as event data; handlers must cast it, and may replace it.
 */
using System;
namespace Lorralor.Assemble.Model.Communication.EventArgs
{
    public class ParameterEventArgs : System.EventArgs
    {
        public ParameterEventArgs(object parameter)
        {
            Parameter = parameter;
        }
        public object Parameter { get; set; }
    }
}
