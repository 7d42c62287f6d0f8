/*
 * Exception thrown when Modbus message processing hits a CRC error.
 */
namespace Lorralor.Assemble.Model.Communication.Modbus
{
    using System;
    using Lorralor.Assemble.Model.Communication;

    public class CRCException : Exception
    {
        // Methods
        public CRCException() : base("CRC Error during message processing")
        {
        }
    }
}
