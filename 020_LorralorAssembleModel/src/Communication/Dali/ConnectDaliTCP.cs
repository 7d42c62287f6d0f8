/*
 * Carries DALI commands over Modbus TCP on port 502. Each call fills a register frame and writes
 * it to holding register 100 of the unit picked by the DALI line; reads then fetch five registers
 * from 101. A transaction counter is embedded in the frame and must come back in the reply for a
 * read to be accepted. Connect must run before IsOpen, Read or Write, since they use the Modbus
 * connection it creates without a null check.
 */
using System;
using System.Text;

namespace Lorralor.Assemble.Model.Communication.Dali
{
    public class ConnectDaliTCP : ConnectDaliBase
    {
        private Modbus.ConnectModbusTCP _modbusConnection;

        /// <summary>
        /// Cycles through 1 to 251 and is advanced after every Read and Write, including failed
        /// ones.
        /// </summary>
        private byte _transactionCounter = 0x01;

        /// <summary>
        /// This field hides the base class field of the same name; the constructor sets both to ci.
        /// </summary>
        private Interfaces.CommunicationInterface _comInterface;
        private string _ip;
        /// <summary>
        /// Defaults in milliseconds, kept when the constructor receives int.MinValue.
        /// </summary>
        private int _sendTimeout = 1000;
        private int _receiveTimeout = 2000;

        /// <summary>
        /// Register frame; each call rewrites entries 0 to 3, while entries 4 and 5 keep their
        /// initial 0.
        /// </summary>
        private ushort[] _txData = new ushort[] { 0, 3, 0, 0, 0, 0 };

        public ConnectDaliTCP( Interfaces.CommunicationInterface ci, string ip, int sendTimeout, int receiveTimeout )
            : base( ci )
        {
            _comInterface = ci;
            _ip = ip;
            if ( sendTimeout != int.MinValue )
                _sendTimeout = sendTimeout;

            if ( receiveTimeout != int.MinValue )
                _receiveTimeout = receiveTimeout;
        }

        public override void Connect()
        {
            _modbusConnection = new Modbus.ConnectModbusTCP( _comInterface, _ip, 502, _sendTimeout, _receiveTimeout );
            _modbusConnection.Connect();
            _modbusConnection.ReconnectBeforeIO = true;
        }

        public override bool IsOpen()
        {
            return ( _modbusConnection.IsOpen() );
        }

        public override void Disconnect()
        {
            if ( _modbusConnection != null )
            {
                _modbusConnection.Disconnect();
                _modbusConnection = null;
            }
        }

        public override Common.DoubleN Read( byte daliLine, DaliCommand command, bool trace )
        {
            Compatibility.MonitorExt.Enter( _lockObject );
            try
            {
                if ( !IsOpen() ) return ( Common.DoubleN ) Common.NullReasons.CommunicationError;

                //DA1=1,DA2=2,DA3=4,DA4=8,DA5=10h,DA6=20h,DA7=40h,DAL=80h,DAA=100h
                byte addr = ( byte ) ( Math.Pow( 2, daliLine ) );


                _txData[ 0 ] = BitConverter.ToUInt16( new byte[] { _transactionCounter, 18 }, 0 ); // Elapse 0x12
                // Register 1 carries the protocol type in its low byte.
                _txData[ 1 ] = BitConverter.ToUInt16( new byte[] { ( byte ) ( command.ProtocolType ), 0 }, 0 );

                // Register 2 carries the high command byte only for 25-bit commands and is zero
                // otherwise.
                if ( command.ProtocolType == DaliProtocolTypes.eDALI25Bit )
                    _txData[ 2 ] = BitConverter.ToUInt16( new byte[] { ( byte ) ( command.DaliHigh ), 0 }, 0 );
                else
                    _txData[ 2 ] = BitConverter.ToUInt16( new byte[] { ( byte ) ( 0 ), ( byte ) ( 0 ) }, 0 );
                // Register 3 holds DaliLow in its low byte and DaliMid in its high byte. Example:
                // mid 0xFE and low 0x10 give 0xFE10.
                _txData[ 3 ] = BitConverter.ToUInt16( new byte[] { ( byte ) ( command.DaliLow ), ( byte ) ( command.DaliMid ) }, 0 );

                if ( _modbusConnection.WriteMultiRegister( addr, 100, _txData, trace ) == false ) return ( Common.DoubleN ) Common.NullReasons.CommunicationError;

                // A reply is accepted only if it has five values, the first is not a communication
                // error and has high byte 18, and the fourth equals the current counter. The third
                // register is then returned as the value.
                var returnValue = _modbusConnection.ReadMulti( addr, Modbus.ReadFunctions.F3_Read_Holding_Registers, 101, 5, trace );
                if ( returnValue.Length == 5 && returnValue[ 0 ] != ( Common.DoubleN ) Common.NullReasons.CommunicationError && ( byte ) ( BitConverter.GetBytes( ( UInt16 ) returnValue[ 0 ].Value )[ 1 ] ) == 18 && returnValue[ 3 ] == ( double ) _transactionCounter )
                {
                    return ( returnValue[ 2 ] );
                }
                return ( Common.DoubleN ) Common.NullReasons.NoValidAnswer;
            }
            finally
            {
                // The counter is advanced in finally, so even early returns and exceptions make
                // the next call use a new number; 251 wraps to 1.
                if ( _transactionCounter > 250 ) _transactionCounter = 1;
                else _transactionCounter++;

                Compatibility.MonitorExt.Exit( _lockObject );
            }
        }

        public override bool Write( byte daliLine, DaliCommand command, bool trace )
        {
            Compatibility.MonitorExt.Enter( _lockObject );
            try
            {
                if ( !IsOpen() ) return false;
                //DA1=1,DA2=2,DA3=4,DA4=8,DA5=10h,DA6=20h,DA7=40h,DAL=80h,DAA=100h
                byte addr = ( byte ) ( Math.Pow( 2, daliLine ) );

                _txData[ 0 ] = BitConverter.ToUInt16( new byte[] { _transactionCounter, 18 }, 0 );
                _txData[ 1 ] = BitConverter.ToUInt16( new byte[] { ( byte ) ( command.ProtocolType ), 0 }, 0 );
                if ( command.ProtocolType == DaliProtocolTypes.eDALI25Bit )
                    _txData[ 2 ] = BitConverter.ToUInt16( new byte[] { ( byte ) ( command.DaliHigh ), 0 }, 0 );
                else
                    _txData[ 2 ] = BitConverter.ToUInt16( new byte[] { ( byte ) ( 0 ), ( byte ) ( 0 ) }, 0 );

                _txData[ 3 ] = BitConverter.ToUInt16( new byte[] { ( byte ) ( command.DaliLow ), ( byte ) ( command.DaliMid ) }, 0 );
                // Write reports only whether the register write succeeded; no reply registers are
                // read.
                return _modbusConnection.WriteMultiRegister( addr, 100, _txData, trace );
            }
            finally
            {
                if ( _transactionCounter > 250 ) _transactionCounter = 1;
                else _transactionCounter++;

                Compatibility.MonitorExt.Exit( _lockObject );
            }
        }
    }
}
