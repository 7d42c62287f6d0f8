/*
 * Sends DALI commands over a serial port as five-byte frames and reads back a five-byte reply.
 * Read and Write each take the shared lock and open the port on first use through IsOpen. They
 * then reset the receive count and the port buffers, build the frame with Query, write it, wait
 * the configured pause, and collect up to five reply bytes. Read turns the low three bits of the
 * first reply byte into a status that picks which bytes form the value. Write treats a full reply
 * with status 0 or 1 as success.
 */
using System;
using System.Linq;

namespace Lorralor.Assemble.Model.Communication.Dali
{
    public class ConnectDaliRS232 : ConnectDaliBase
    {
        private System.IO.Ports.SerialPort _port;
        private string _comport;
        private int _baudrate;
        private int _sendTimeout = 3000;
        private int _receiveTimeout = 3000;
        private int _databits;
        /// <summary>
        /// Pause in milliseconds between sending a frame and starting to read the reply.
        /// </summary>
        private int _sleep;
        private System.IO.Ports.StopBits _stopbits;
        private System.IO.Ports.Parity _parity;

        /// <summary>
        /// Outgoing frame, reused by every call: byte 0 is the type (3, or 4 for 25-bit), bytes 1
        /// to 3 are the high, mid and low command bytes, and byte 4 is the XOR of bytes 0 to 3.
        /// </summary>
        private byte[] _tx = new byte[] { 0x03, 0x00, 0x00, 0x00, 0x00 };
        /// <summary>
        /// Reply buffer; only the first _length entries are written by the current exchange.
        /// </summary>
        private byte[] _rx = new byte[5];

        private byte[] _b = null;
        /// <summary>
        /// Count of reply bytes stored so far; ClearBuffer sets it to zero before each exchange.
        /// </summary>
        private int _length = 0;

        public ConnectDaliRS232( Interfaces.CommunicationInterface ci, string comport, int baudrate, int databits, System.IO.Ports.StopBits stopbits, System.IO.Ports.Parity parity, int sleep, int sendTimeout, int receiveTimeout )
            : base( ci )
        {
            _comport = comport;
            _baudrate = baudrate;
            _parity = parity;
            _stopbits = stopbits;
            _databits = databits;
            _sleep = sleep;
            // int.MinValue means "not given" and keeps the 3000 ms default from the field
            // initializer.
            if ( sendTimeout != int.MinValue )
                _sendTimeout = sendTimeout;
            if ( receiveTimeout != int.MinValue )
                _receiveTimeout = receiveTimeout;
        }

        public override void Connect()
        {
            // Any existing port is closed and dropped first, so calling Connect again reopens the
            // port rather than keeping two instances.
            if ( _port != null )
            {
                GlobalsMfc.SafeClose( _port, true );
                _port = null;
            }

            _port = new System.IO.Ports.SerialPort( _comport, _baudrate );

            _port.ReadTimeout = _receiveTimeout;
            _port.WriteTimeout = _sendTimeout;

            _port.DataBits = _databits;
            _port.Parity = _parity;
            _port.StopBits = _stopbits;
            // _port is assigned before Open, so if Open throws, a non-null closed port remains and
            // later IsOpen calls return false until Connect runs again.
            _port.Open();
        }

        public override bool IsOpen()
        {
            // The port is only created here when none exists yet, and Connect may throw to the
            // caller.
            if ( _port == null )
            {
                Connect();
            }

            return ( _port.IsOpen );
        }
        public override void Disconnect()
        {
            if ( _port != null )
            {
                GlobalsMfc.SafeClose( _port, true );
                _port = null;
            }
        }

        public override Common.DoubleN Read( byte daliLine, DaliCommand command, bool trace )
        {
            // The lock serializes exchanges, because _tx, _rx, _b and _length are shared instance
            // state.
            Compatibility.MonitorExt.Enter( _lockObject );
            try
            {
                if ( !IsOpen() ) return ( Common.DoubleN ) Common.NullReasons.CommunicationError;

                try
                {
                    // Stale bytes are cleared so a late reply to an earlier frame isn't taken as
                    // this answer. If discarding fails, the port is dropped so the next call
                    // reconnects, and the exception is rethrown.
                    ClearBuffer();
                    _port.DiscardInBuffer();
                    _port.DiscardOutBuffer();
                }
                catch ( Exception ex )
                {
                    Disconnect();
                    Compatibility.LogMfc.Debug( "Error procudes from port discard" );
                    throw;
                }

                Query( command );
                _port.BaseStream.Write( _tx, 0, _tx.Length );
                if ( trace )
                {
                    string tx = string.Empty;
                    for ( int a = 0; a < _tx.Length; a++ )
                    {
                        tx += " | " + string.Format( "{0:X}", _tx[ a ] );
                    }
                    Compatibility.LogMfc.Debug( "TX : " + tx );
                }
                // The sleep gives the interface time to answer; each byte read can still block for
                // up to ReadTimeout.
                System.Threading.Thread.Sleep( _sleep );

                _b = new byte[ 1 ];
                try
                {
                    // Bytes are read one at a time until five are stored or the stream returns 0,
                    // and zero bytes are skipped while nothing is stored yet. Example: incoming 00
                    // 00 0A 12 34 56 78 stores 0A 12 34 56 78.
                    while ( _length < 5 && _port.BaseStream.Read( _b, 0, 1 ) != 0 )
                    {
                        if ( _length == 0 && _b[ 0 ] == 0 )
                        {
                            continue;
                        }

                        _rx[ _length ] = _b[ 0 ];
                        _length++;
                    }
                }
                catch ( Exception )
                {
                    // A read timeout or other stream error is logged with the bytes gathered so
                    // far and then rethrown.
                    if ( trace )
                    {
                        string rx = string.Empty;
                        for ( int a = 0; a < _length; a++ )
                        {
                            rx += " | " + string.Format( "{0:X}", _rx[ a ] );
                        }
                        Compatibility.LogMfc.Debug( "RX error : " + rx );
                    }
                    throw;
                }

                if ( trace )
                {
                    string rx = string.Empty;
                    for ( int a = 0; a < _length; a++ )
                    {
                        rx += " | " + string.Format( "{0:X}", _rx[ a ] );
                    }
                    Compatibility.LogMfc.Debug( "RX : " + rx );
                }

                // The status is the low three bits of the first reply byte. Example: 0x0A is
                // binary 1010, so the status is 2.
                byte status = 0;
                status = Common.Bits.SetBit( status, 0, Common.Bits.IsBitSet( _rx[ 0 ], 0 ) );
                status = Common.Bits.SetBit( status, 1, Common.Bits.IsBitSet( _rx[ 0 ], 1 ) );
                status = Common.Bits.SetBit( status, 2, Common.Bits.IsBitSet( _rx[ 0 ], 2 ) );

                // Status 2 means one data byte, taken from _rx[3]. Any status other than 2, 3 or 4
                // yields NoValidAnswer.
                if ( status == 2 )
                {
                    return ( double ) _rx[ 3 ];
                }
                else if ( status == 3 )
                {
                    // Status 3 gives a 16-bit value with _rx[2] as the low byte on a little-endian
                    // machine. Example: 0x34, 0x12 gives 0x1234 = 4660.
                    return ( double ) ( BitConverter.ToUInt16( new byte[] { _rx[ 2 ], _rx[ 3 ] }, 0 ) );
                }
                else if ( status == 4 )
                {
                    // Status 4 gives a 24-bit value from _rx[1] (lowest) to _rx[3]. A zero fourth
                    // byte pads it to the four bytes ToUInt32 needs.
                    return ( double ) ( BitConverter.ToUInt32( new byte[] { _rx[ 1 ], _rx[ 2 ], _rx[ 3 ], 0 }, 0 ) );
                }
                else
                {
                    return ( Common.DoubleN ) Common.NullReasons.NoValidAnswer;
                }

            }
            finally
            {
                // Releasing the lock in finally covers the early return and every rethrown
                // exception.
                System.Threading.Monitor.Exit( _lockObject );
            }
        }

        public override bool Write( byte daliLine, DaliCommand command, bool trace )
        {
            Compatibility.MonitorExt.Enter( _lockObject );
            try
            {
                // Write reports a closed port as false instead of a null reason.
                if ( !IsOpen() ) return false;

                try
                {
                    ClearBuffer();
                    _port.DiscardInBuffer();
                    _port.DiscardOutBuffer();
                }
                catch ( Exception ex )
                {
                    Disconnect();
                    Compatibility.LogMfc.Debug( "Error procudes from port discard" );
                    throw;
                }
                Query( command );
                _port.BaseStream.Write( _tx, 0, _tx.Length );
                if ( trace )
                {
                    string tx = string.Empty;
                    for ( int a = 0; a < _tx.Length; a++ )
                    {
                        tx += " | " + string.Format( "{0:X}", _tx[ a ] );
                    }
                    Compatibility.LogMfc.Debug( "TX : " + tx );
                }
                System.Threading.Thread.Sleep( _sleep );

                _b = new byte[ 1 ];
                // This is the same collection loop as in Read but without a catch, so a timeout
                // propagates unlogged.
                while ( _length < 5 && _port.BaseStream.Read( _b, 0, 1 ) != 0 )
                {
                    if ( _length == 0 && _b[ 0 ] == 0 )
                    {
                        continue;
                    }

                    _rx[ _length ] = _b[ 0 ];
                    _length++;
                }

                if ( trace )
                {
                    string rx = string.Empty;
                    for ( int a = 0; a < _length; a++ )
                    {
                        rx += " | " + string.Format( "{0:X}", _rx[ a ] );
                    }
                    Compatibility.LogMfc.Debug( "RX : " + rx );
                }

                byte status = 0;
                status = Common.Bits.SetBit( status, 0, Common.Bits.IsBitSet( _rx[ 0 ], 0 ) );
                status = Common.Bits.SetBit( status, 1, Common.Bits.IsBitSet( _rx[ 0 ], 1 ) );
                status = Common.Bits.SetBit( status, 2, Common.Bits.IsBitSet( _rx[ 0 ], 2 ) );

                // Success needs all five bytes and status 0 or 1. Example: a five-byte reply
                // starting 0x01 gives true, while one starting 0x02 gives false.
                if ( _length == 5 && status <= 1 )
                {
                    return true;
                }
                return false;
            }
            finally
            {
                System.Threading.Monitor.Exit( _lockObject );
            }
        }

        /// <summary>
        /// Only the count is reset; the old _rx contents are overwritten as new bytes arrive.
        /// </summary>
        private void ClearBuffer()
        {
            _length = 0;
        }

        private void Query( DaliCommand b )
        {
            if ( b.ProtocolType == DaliProtocolTypes.eDALI25Bit ) _tx[ 0 ] = 4;
            else _tx[ 0 ] = 3;

            _tx[ 1 ] = b.DaliHigh;
            _tx[ 2 ] = b.DaliMid;
            _tx[ 3 ] = b.DaliLow;

            // The checksum covers bytes 0 to 3. Example: 03 FE 10 00 gives 03^FE = FD, FD^10 = ED,
            // ED^00 = ED.
            _tx[ 4 ] = XOR( _tx, 4 );
        }

        /// <summary>
        /// XOR of the first count bytes of b; a count of 0 gives 0.
        /// </summary>
        private byte XOR( byte[] b, int count )
        {
            byte answer = 0;
            for ( int a = 0; a < count; a++ )
            {
                answer = ( byte ) ( answer ^ b[ a ] );
            }
            return answer;
        }
    }
}
