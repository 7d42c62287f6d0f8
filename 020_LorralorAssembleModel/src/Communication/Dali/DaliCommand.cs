/*
 * Holds one DALI command frame as three raw bytes (DaliHigh, DaliMid, DaliLow) plus the protocol
 * variant. DaliCommandGenerator fills these bytes; this class applies no checks or encoding of its
 * own.
 */
using System;

namespace Lorralor.Assemble.Model.Communication.Dali
{
    public class DaliCommand
    {
        /// <summary>
        /// Protocol variant chosen by the caller; when it is eDALI25Bit,
        /// DaliCommandGenerator.Create puts 4 in DaliHigh instead of 0.
        /// </summary>
        private DaliProtocolTypes protocol;
        private Byte high;
        private Byte mid;
        private Byte low;
        public DaliCommand()
        {

        }

        public DaliProtocolTypes ProtocolType
        {
            get
            {
                return protocol;
            }
            set
            {
                protocol = value;
            }
        }
        public Byte DaliHigh
        {
            get
            {
                return high;
            }
            set
            {
                high = value;
            }
        }
        public Byte DaliMid
        {
            get
            {
                return mid;
            }
            set
            {
                mid = value;
            }
        }
        public Byte DaliLow
        {
            get
            {
                return low;
            }
            set
            {
                low = value;
            }
        }
    }
}
