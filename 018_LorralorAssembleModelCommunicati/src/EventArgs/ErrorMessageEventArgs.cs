/*
 * Wraps an error message string as event data; handlers may overwrite it later.
 */
using System;
namespace Lorralor.Assemble.Model.Communication.EventArgs
{
    public class ErrorMessageEventArgs : System.EventArgs
    {
        public ErrorMessageEventArgs(string message)
        {
            Message = message;
        }
        public string Message { get; set; }
    }
}
