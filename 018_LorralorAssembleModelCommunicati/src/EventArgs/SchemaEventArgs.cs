/*
 * Delivers a visualization Schema to event handlers; the constructor stores the reference without
 * checks, so null passes through.
 */
using System;
using Lorralor.Assemble.ViewModel.Visualization;

namespace Lorralor.Assemble.Model.Communication.EventArgs
{
    /// <summary>
    /// Schema event arguments
    /// </summary>
    public class SchemaEventArgs : System.EventArgs
    {
        public SchemaEventArgs(Schema schema)
        {
            Schema = schema;
        }

        public Schema Schema { get; }
    }
}
