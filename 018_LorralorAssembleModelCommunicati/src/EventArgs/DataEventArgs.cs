using System;

namespace Lorralor.Assemble.Model.Communication.EventArgs
{
    /// <summary>
    /// Event delegate given when changing a measurement item.
    /// </summary>
    public class DataEventArgs : System.EventArgs
    {
        /// <summary>
        /// Cs id
        /// </summary>
        public string CsID { get; private set; }

        /// <summary>
        /// Function Block
        /// </summary>
        public string FunctionBlock { get; private set; }

        /// <summary>
        /// Data item.
        /// </summary>
        public DataItem Item { get; private set; }

        /// <summary>
        /// Create a new instance.
        /// </summary>
        public DataEventArgs(string csId, string functionBlock, DataItem value)
        {
            // All values are stored as given with no checks, so null or empty ids reach handlers
            // unchanged.
            CsID = csId;
            FunctionBlock = functionBlock;
            Item = value;
        }
    }
}
