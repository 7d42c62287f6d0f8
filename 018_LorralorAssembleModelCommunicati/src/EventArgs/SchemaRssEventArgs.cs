/*
 * Delivers a SchemaRss to event handlers; the constructor stores the reference as given, and
 * Schema cannot be reassigned afterwards.
 */
using System;
using Lorralor.Assemble.ViewModel.Connect;

namespace Lorralor.Assemble.Model.Communication.EventArgs
{
    /// <summary>
    /// Schema event arguments
    /// </summary>
    public class SchemaRssEventArgs : System.EventArgs
    {
        public SchemaRssEventArgs(SchemaRss schema)
        {
            Schema = schema;
        }

        public SchemaRss Schema { get; }
    }
}
