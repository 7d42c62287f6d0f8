/*
 * Forms the shared base for Modbus connections: subclasses supply the transport through the
 * abstract connect, read and write members, while the static helpers here build request frames and
 * turn response frames into DoubleN values through ModbusStackNative. Every helper that calls the
 * native stack first calls AdjustProtocol, which re-initialises the stack only when the protocol
 * byte changes. Each of those helpers runs under the static lock _protected, because the current
 * protocol and the scratch arrays _bytes2, _bytes4 and _bytes8 are shared by all instances and
 * threads. The Create* builders fill a caller's buffer with a request frame. ResponseMatchRequest
 * compares a reply with its request. DecodeValue and DecodeMultiValue unpack registers and pass
 * them to the private Decode for data-type and byte-order handling, while EncodeWriteValue does
 * the reverse for writes.
 */
namespace Lorralor.Assemble.Model.Communication.Modbus
{
	using Lorralor.Assemble.Model.Common;
	using Lorralor.Assemble.Model.Compatibility;
    using Lorralor.Assemble.Model.Communication.Interfaces;

    using Lorralor.Assemble.Model.Ports.Extensions;
	using System;
	using System.Text;
	using Lorralor.Assemble.ZENVOTRO3V32;

	/// <summary>
	/// Holds the communication interface and per-instance frame buffers; concrete subclasses
	/// implement the transport-specific abstract members and reuse the static framing and decoding
	/// helpers.
	/// </summary>
	public abstract class ConnectModbusBase
	{
		#region Fields

		/// <summary>
		/// Standard Modbus TCP port.
		/// </summary>
		public const ushort MODBUS_TCP_DEFAULT_PORT = 502;

		public const ushort MODBUS_TCP_WAGO_KBUS_DEFAULT_PORT = 500;

		protected const ushort MODBUS_TIMEOUT = 3;

		/// <summary>
		/// Sizes both per-instance frame buffers and is the capacity handed to every native frame
		/// builder, so any buffer passed to the Create* methods should hold at least this many
		/// bytes.
		/// </summary>
		public const ushort MODBUS_MAX_BUFFER_LENGTH = 255;

        /// <summary>
        /// Only stored here; subclasses reach it as a protected field.
        /// </summary>
        protected CommunicationInterface ComInterface;
		#endregion

		#region Constructors
        /// <summary>
        /// Stores the interface as given, with no null check.
        /// </summary>
        public ConnectModbusBase(CommunicationInterface ci)
		{
			ComInterface = ci;
		}

		#endregion Constructors

		#region Methods

		public abstract void Connect();

		public abstract void Disconnect();

		public abstract bool IsOpen();

		public abstract DoubleN Read(byte address, ModbusPortConfigItem config, bool trace);

		public abstract DoubleN Read(byte address, ushort registerID, ReadFunctions function, ushort count, bool trace, DataTypes dataType, bool signed, ByteOrders order);

		public abstract DoubleN ReadDouble(byte address, ushort registerID, ReadFunctions function, ushort count, bool trace, DataTypes dataType, bool signed, ByteOrders order);

		public abstract DoubleN[] ReadMulti(byte address, ModbusPortConfigItem config, bool trace);

		public abstract DoubleN[] ReadMulti(byte address, ReadFunctions function, ushort startRegister, ushort quantity, bool trace);

		public abstract bool Write(byte address, ModbusPortConfigItem config, double value, bool trace);

		/// <summary>
		/// errorResponse is a separate out flag from the bool result; the four-argument overload
		/// below throws it away.
		/// </summary>
		public abstract bool WriteRegister(byte address, ushort registerId, ushort value, bool trace, out bool errorResponse);

		public abstract bool WriteRegisterDouble(byte address, ushort registerId, ushort value, bool trace);

        public abstract bool WriteMultiRegister(byte address, ushort registerId, ushort[] value, bool trace);

        /// <summary>
        /// Reads one unsigned 16-bit register in Modbus byte order.
        /// </summary>
        public DoubleN Read(byte address, ushort registerID, ReadFunctions function, ushort count, bool trace)
        {
            // Unsigned Register with High_Reg_High_Byte keeps the register as received: in Decode,
            // 0x1234 becomes 4660.
            return Read(address, registerID, function, count, trace, DataTypes.Register, false, ByteOrders.High_Reg_High_Byte);
        }

        public bool WriteRegister(byte address, ushort registerId, ushort value, bool trace)
        {
            bool errorResponse;
            // errorResponse must be supplied to the abstract overload but is discarded, so callers
            // of this overload see only the bool result.
            return WriteRegister(address, registerId, value, trace, out errorResponse);
        }
		#endregion Methods
        /// <summary>
        /// Per-instance request and response buffers of MODBUS_MAX_BUFFER_LENGTH bytes each; unlike
        /// the static scratch arrays, they are not shared between connections.
        /// </summary>
        protected byte[] _write_message = new byte[MODBUS_MAX_BUFFER_LENGTH];

        protected byte[] _response_message = new byte[MODBUS_MAX_BUFFER_LENGTH];

        protected byte[] _response_message_buffer = new byte[1];


        /// <summary>
        /// Static lock guarding the native stack's protocol setting, _currentProtocol and the
        /// shared scratch arrays; every native call and every Decode call in this class runs while
        /// it is held.
        /// </summary>
        static TraceLockObject _protected = new TraceLockObject("_protected");

        /// <summary>
        /// Scratch arrays for assembling 2, 4 and 8 byte values in Decode; being static, concurrent
        /// decodes would overwrite each other's bytes without _protected.
        /// </summary>
        static byte[] _bytes2 = new byte[2];

        static byte[] _bytes4 = new byte[4];

        static byte[] _bytes8 = new byte[8];

        /// <summary>
        /// Last protocol passed to ModbusStackNative.Init; it starts at 0xff, so the first
        /// AdjustProtocol call with any other value initialises the stack.
        /// </summary>
        static byte _currentProtocol = 0xff;

        /// <summary>
        /// Builds one error entry per sub-configuration, so the array lines up with the results
        /// DecodeMultiValue returns for the same config.
        /// </summary>
        protected static DoubleN[] CreateMultiCommunicationError(ModbusPortConfigItem config)
        {
            return CreateMultiCommunicationError(config.MultiConfigs.Count);
        }




        /// <summary>
        /// Fills an array of the given length with CommunicationError entries; a count of zero
        /// yields an empty array, and a negative count throws from the array allocation.
        /// </summary>
        protected static DoubleN[] CreateMultiCommunicationError(int count)
        {
            DoubleN[] results = new DoubleN[count];
            for (int i = 0; i < results.Length; i++)
            {
                results[i] = (DoubleN)NullReasons.CommunicationError;
            }
            return results;
        }




        /// <summary>
        /// Checks a response against its request using the first five bytes. Frames under six bytes
        /// are rejected. Bytes 0 and 1 cause rejection only when both differ, so a match on either
        /// is enough to continue. Bytes 2, 3 and 4 must then all be equal. When one of those three
        /// differs, the first five byte pairs are logged as index:request=response and false is
        /// returned.
        /// </summary>
        protected bool ResponseMatchRequest(byte[] message, byte[] response_message, int response_message_length, bool trace)
        {
            if (response_message_length < 6)
            {
                return false;
            }

            if (response_message[0] != message[0] && response_message[1] != message[1])
            {
                return false;
            }

            if (response_message[2] == message[2]
                && response_message[3] == message[3]
                && response_message[4] == message[4]
                )
            {
                return true;
            }

            StringBuilder sb = new StringBuilder("message mismatch ");
            for (int i = 0; i < 5; i++)
            {
                sb.Append(' ');
                sb.Append(i);
                sb.Append(':');
                sb.Append(message[i]);
                sb.Append("=");
                sb.Append(response_message[i]);
            }
            LogMfc.Debug(sb.ToString());
            return false;
        }

        /// <summary>
        /// Switches the native stack to the given protocol and builds a read request into message,
        /// all under the lock, so the switch and the build cannot interleave with another thread's
        /// decode; message_length is the frame size the native builder reports.
        /// </summary>
        internal static void CreateReadMessage(byte protocol, byte address, ushort registerId, byte function, ushort count, byte[] message, out uint message_length)
        {
            MonitorExt.Try2Enter(_protected, 102, 2000);
            try
            {
                AdjustProtocol(protocol);
                message_length = 0;
                message_length = ModbusStackNative.BuildReadRequest(message, MODBUS_MAX_BUFFER_LENGTH, address, function, registerId, count);
            }
            finally
            {
                MonitorExt.Exit(_protected);
            }
        }

        /// <summary>
        /// Convenience overload that takes function, quantity, data type, sign and byte order from
        /// config.
        /// </summary>
        public static DoubleN DecodeValue(byte[] message, int message_length, byte type, byte address, ModbusPortConfigItem config, bool trace)
        {
            return DecodeValue(message, message_length, type, address, config.FunctionRead, config.Quantity, config.DataType, config.Signed, config.ByteOrder, trace);
        }

        /// <summary>
        /// Turns a response frame into one value. Frames shorter than six bytes, a zero count or a
        /// length beyond the buffer log the arguments and give CommunicationError. Coil and input
        /// reads are taken straight from the frame's trailing bytes. Every other function is
        /// unpacked by the native stack, checked for function code and, for type 1, checksum, and
        /// then handed to Decode. Any exception inside is logged and returned as
        /// CommunicationError, including CRCException or an index error from a register array too
        /// short for the data type.
        /// </summary>
        public static unsafe DoubleN DecodeValue(byte[] message, int message_length, byte type, byte address, ReadFunctions rfunction, UInt16 count, DataTypes dataType, bool signed, ByteOrders order, bool trace)
        {
            if (message_length < 6 || count < 1 || message_length > message.Length)
            {

               
                LogMfc.Debug("message_length=" + message_length.ToString() + ",count=" + count.ToString()
                        + ",type=" + type.ToString() + ",address=" + address.ToString() + ",function=" + rfunction.ToString()
                        + ",dataType=" + dataType.ToString() + ",signed=" + signed.ToString() + ",order=" + order.ToString()
                        );
                return (DoubleN)NullReasons.CommunicationError;
            }

            // The arguments are logged whenever trace is set, and for counts above 32 even without
            // trace.
            if (trace || count > 32)
            {
                LogMfc.Debug("message_length=" + message_length.ToString() + ",count=" + count.ToString()
                        + ",type=" + type.ToString() + ",address=" + address.ToString() + ",function=" + rfunction.ToString()
                        + ",dataType=" + dataType.ToString() + ",signed=" + signed.ToString() + ",order=" + order.ToString()
                        );
            }

            try
            {
                
                // This branch runs without the lock and without function-code or checksum checks,
                // reading bytes directly from message.
                if (rfunction == ReadFunctions.F1_Read_Coil || rfunction == ReadFunctions.F2_Read_Input)
                {
                    // At most 8 bits are accepted, and larger counts return CommunicationError.
                    // The nested check logs only counts from 9 to 32, because counts above 32 were
                    // already logged before the try.
                    if (count > 8)
                    {
                        if (count <= 32)
                        {
                            LogMfc.Debug("message_length=" + message_length.ToString() + ",count=" + count.ToString()
                                          + ",type=" + type.ToString() + ",address=" + address.ToString() + ",function=" + rfunction.ToString()
                                          + ",dataType=" + dataType.ToString() + ",signed=" + signed.ToString() + ",order=" + order.ToString()
                                          );
                        }
                        return (DoubleN)NullReasons.CommunicationError;
                    }

                    double value = 0.0;
                    // j starts at the frame's last byte, or two bytes earlier for type 1 so the
                    // trailing checksum is skipped.
                    int j = message_length - 1;
                    if (type == 1)
                    {
                        j -= 2; // exclude checksum
                    }
                    int i = 0;
                    double multiply = 1;
                    // Each pass takes one byte per 8 bits, walking backwards with weights 1, 256
                    // and so on. Because count is at most 8 here, the loop runs exactly once: with
                    // count 5 and a 9-byte type 1 frame, value is message[6].
                    while (i < count)
                    {
                        value += message[j] * multiply;
                        multiply *= 256;
                        i += 8;
                        j--;
                    }

                    if (trace)
                    {
                        LogMfc.Debug("Response: coils=" + count + ", bytes/bits=" + i + ",value=" + value);
                    }
                    
                    return new DoubleN(value);
                    
                }

                // Everything below shares the static protocol state and the static scratch
                // buffers, so it must stay inside this lock. AdjustProtocol, ModbusStackNative.DecodeResponse and
                // Decode all need it.
                MonitorExt.Try2Enter(_protected, 201, 2000);
                try
                {

                    // The protocol switch must happen inside the lock entered above, because
                    // _currentProtocol and the native stack's setting are shared.
                    AdjustProtocol(type);
                    // IsBlockingId is set to a distinct number before each step, here and in the
                    // other locked methods, so the lock object records which step its holder
                    // reached; BlockingDetails is cleared in finally.
                    _protected.IsBlockingId = 221;

                    byte function = (byte)rfunction;
                    // register_length starts as count and is passed to the native decoder by
                    // pointer. Its value is also cast to byte for the capacity argument, so counts
                    // above 255 wrap in that argument.
                    UInt16 register_length = count;
                    // Holds one slot per requested register; Decode reads only as many as the data
                    // type needs (1, 2 or 4).
                    UInt16[] response_registers = new UInt16[count];
                    // ModbusStackNative.DecodeResponse writes the function code it finds in the frame back
                    // through the pointer. The check that follows depends on that written-back
                    // value.
                    ModbusStackNative.DecodeResponse(message, (UInt16)message_length, &address, &function, &register_length,
                                       response_registers, (byte)register_length);
                    _protected.IsBlockingId = 231;

                    // A function code that differs from the request, or a bad checksum on a type 1
                    // frame, throws CRCException, which the outer catch turns into
                    // CommunicationError.
                    if (function != (byte)rfunction || (type == 1 && !CrcHelper.CheckCrc(ref message, message_length)))
                    {
                        throw new CRCException();
                    }
                    _protected.IsBlockingId = 241;
                    
                    // Decode stays inside the lock because it writes the static scratch arrays.
                    DoubleN value = Decode(dataType, signed, order, response_registers, trace);
                    return value;
                }
                finally
                {
                    _protected.BlockingDetails = string.Empty;
                    MonitorExt.Exit(_protected);
                }
            }
            catch (System.Exception ex)
            {
                LogMfc.DebugExc("message_length=" + message_length.ToString() + ",count=" + count.ToString()
                                         + ",type=" + type.ToString() + ",address=" + address.ToString() + ",function=" + rfunction.ToString()
                                         + ",dataType=" + dataType.ToString() + ",signed=" + signed.ToString() + ",order=" + order.ToString(), ex);

                return (DoubleN)NullReasons.CommunicationError;

            }
        }

		/// <summary>
		/// Decodes one response that covers several configured values. The length checks mirror
		/// DecodeValue and return an all-error array sized to config.MultiConfigs. After the native
		/// stack unpacks quantity registers and the function code and checksum are checked, each
		/// sub-configuration in turn takes its registers from the response, skipping gaps between
		/// register IDs, and is decoded with its own data type, sign and byte order. Unlike
		/// DecodeValue, a CRCException or any other exception is not caught here and reaches the
		/// caller.
		/// </summary>
		public static unsafe DoubleN[] DecodeMultiValue(byte[] message, int message_length, byte type, byte address, ModbusPortConfigItem config, UInt16 quantity)
		{
			if (message_length < 6 || quantity < 1 || message_length > message.Length)
			{
				return CreateMultiCommunicationError(config);
			}

			MonitorExt.Try2Enter(_protected, 202, 2000);
			try
			{

				AdjustProtocol(type);
				UInt16[] response_registers = new UInt16[quantity];
				// results has one slot per sub-configuration, however many registers arrived.
				DoubleN[] results = new DoubleN[config.MultiConfigs.Count];

				_protected.IsBlockingId = 222;

				byte function = (byte)config.FunctionRead;
				ModbusStackNative.DecodeResponse(message, (UInt16)message_length, &address, &function, &quantity,
									response_registers, (byte)quantity);
				_protected.IsBlockingId = 232;

				if (function != (byte)config.FunctionRead || (type == 1 && !CrcHelper.CheckCrc(ref message, message_length)))
				{
					throw new CRCException();
				}
				// j is the read position in response_registers; the first sub-configuration always
				// starts at index 0, whatever its RegisterID.
				int j = 0;
				int length = results.Length;
				if (length > config.MultiConfigs.Count)
				{
					length = config.MultiConfigs.Count;
				}
				UInt16 prevRegID = 65535;
				_protected.IsBlockingId = 242;
				for (int i = 0; i < length; i++)
				{
					ModbusPortConfigItem tmp_config = config.MultiConfigs[i];

					// Any data type without a register count, including Byte, abandons the whole
					// decode with all-error results.
					int values_count = CalcValuesCount(tmp_config.DataType);
					if (values_count == -1)
					{
						return CreateMultiCommunicationError(config);
					}

					// 65535 marks that no sub-configuration has been placed yet. After the first
					// item, the registers between the previous item and this one are skipped,
					// sized by this item's own count. A Float at 100 followed by a Float at 104
					// skips 104 - 100 - 2 = 2 registers, so the second item reads indices 4 and 5.
					// A zero or negative gap skips nothing.
					if (prevRegID != 65535)
					{

						for (int l = tmp_config.RegisterID - prevRegID - values_count; l > 0; l--)
						{
							j++;
						}
					}
					prevRegID = tmp_config.RegisterID;

					ushort[] response_regs = new UInt16[values_count];

					// The copy stops at the end of the response; missing registers stay 0 in
					// response_regs instead of raising an error.
					int reg_count = j + values_count;
					if (reg_count > response_registers.Length)
					{
						reg_count = response_registers.Length;
					}
					for (int k = j; k < reg_count; k++)
					{
						response_regs[k - j] = response_registers[k];
					}
					j += values_count;

					// trace is passed as false, so per-item decodes are never traced.
					DoubleN result = Decode(tmp_config.DataType, tmp_config.Signed, tmp_config.ByteOrder, response_regs, false);

					results[i] = result;

				}

				return results;
			}
			finally
			{
				MonitorExt.Exit(_protected);
			}
		}


        /// <summary>
        /// Instance variant that returns every register as a plain unsigned value, with no
        /// data-type or byte-order handling. The lock is entered and the protocol switched before
        /// the length check. A frame under six bytes returns quantity CommunicationError entries. A
        /// function-code mismatch or a bad type 1 checksum throws CRCException to the caller.
        /// </summary>
        public unsafe DoubleN[] DecodeMultiValue(byte[] message, int message_length, byte type, byte address, byte function, UInt16 quantity)
        {
            MonitorExt.Try2Enter(_protected, 203, 2000);
            try
            {
                AdjustProtocol(type);
                if (message_length < 6)
                {
                    DoubleN[] results = new DoubleN[quantity];
                    for (int i = 0; i < results.Length; i++)
                    {
                        results[i] = (DoubleN)NullReasons.CommunicationError;
                    }
                    return results;
                }
                _protected.IsBlockingId = 223;

                UInt16[] response_registers = new UInt16[quantity];
                DoubleN[] double_response_registers = new DoubleN[quantity];

                // The requested code is saved because the native decoder overwrites function with
                // the code it finds in the frame.
                byte requested_function = function;
                ModbusStackNative.DecodeResponse(message, (UInt16)message_length, &address, &function, &quantity,
                                        response_registers, (byte)quantity);
                _protected.IsBlockingId = 233;

                if (function != requested_function || (type == 1 && !CrcHelper.CheckCrc(ref message, message_length)))
                {
                    throw new CRCException();
                }
                _protected.IsBlockingId = 243;
                
                // Splits each register into low and high bytes and reassembles them with
                // BitConverter. On a little-endian host this gives back the register unchanged:
                // 0x1234 yields 4660.
                for (int i = 0; i < double_response_registers.Length; i++)
                {
                    UInt16 reg = response_registers[i];
                    DoubleN dbl = default(DoubleN);
                    dbl = (DoubleN)System.BitConverter.ToUInt16(new byte[] { (byte)(reg % 256), (byte)(reg / 256) }, 0);
                    double_response_registers[i] = dbl;
                }

                return double_response_registers;
            }
            finally
            {
                MonitorExt.Exit(_protected);
            }
        }


        /// <summary>
        /// Rebuilds one value from registers already held as DoubleN, such as those the instance
        /// DecodeMultiValue returns. Any missing value makes the whole result CommunicationError.
        /// Negative entries are cast through short, so -1 becomes 0xFFFF; others are truncated to
        /// ushort. The registers are then decoded with config's data type, sign and byte order,
        /// under the lock because Decode writes the static scratch arrays.
        /// </summary>
        public DoubleN Decode(ModbusPortConfigItem config, DoubleN[] values)
        {
            MonitorExt.Try2Enter(_protected, 204, 2000);
            try
            {
                ushort[] registers = new ushort[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    if (!values[i].HasValue)
                    {
                        return (DoubleN)NullReasons.CommunicationError;
                    }

                    if (values[i].Value < 0)
                    {
                        registers[i] = (ushort)((short)values[i].Value);
                    }
                    else
                    {
                        registers[i] = (ushort)((ushort)values[i].Value);
                    }
                }
                return Decode(config.DataType, config.Signed, config.ByteOrder, registers, false);
            }
            finally
            {
                MonitorExt.Exit(_protected);
            }
        }

        /// <summary>
        /// Combines one, two or four registers into a value by data type, sign and byte order. It
        /// assembles the bytes in a static scratch array and reads them with BitConverter, so it
        /// must run under _protected, and every caller here holds it. The layouts below assume a
        /// little-endian host. The register array needs as many entries as the type uses, or an
        /// IndexOutOfRangeException is thrown.
        /// </summary>
        private static DoubleN Decode(DataTypes dataType, bool signed, ByteOrders order, ushort[] response_registers, bool trace)
        {
            DoubleN value = default(DoubleN);
            value = (DoubleN)0.0;
            switch (dataType)
            {
                case DataTypes.Byte:
                    // Byte shifts the first register left by 8, so 0x0012 decodes to 0x1200
                    // (4608).
                    value = (DoubleN)(response_registers[0] << 8);
                    break;
                case DataTypes.Register:
                    // The *_High_Byte orders and Wago keep the register's bytes as sent, so 0x1234
                    // gives 4660 unsigned. The *_Low_Byte orders swap them, so 0x1234 gives 0x3412
                    // (13330).
                    switch (order)
                    {
                        case ByteOrders.Low_Reg_High_Byte:
                        case ByteOrders.High_Reg_High_Byte:
                        case ByteOrders.Wago:
                            _bytes2[0] = (byte)(response_registers[0] % 256);
                            _bytes2[1] = (byte)(response_registers[0] / 256);
                            break;
                        case ByteOrders.Low_Reg_Low_Byte:
                        case ByteOrders.High_Reg_Low_Byte:
                            _bytes2[0] = (byte)(response_registers[0] / 256);
                            _bytes2[1] = (byte)(response_registers[0] % 256);
                            break;
                    }
                    if (signed)
                    {
                        // With signed set, 0xFFFF in a high-byte order decodes to -1 instead of
                        // 65535.
                        value = (DoubleN)System.BitConverter.ToInt16(_bytes2, 0);
                    }
                    else
                    {
                        value = (DoubleN)System.BitConverter.ToUInt16(_bytes2, 0);
                    }
                    if (trace)
                    {
                        LogMfc.TraceBytes(_bytes2, "Decode_Register");
                    }
                    break;
                case DataTypes.Integer:
                    // High_Reg_High_Byte and Wago treat register 0 as the high word: registers
                    // {0x0001, 0x0002} give 0x00010002 = 65538. Low_Reg_High_Byte treats register
                    // 0 as the low word, giving 0x00020001 = 131073. The *_Low_Byte variants keep
                    // the same word order but swap the bytes inside each register.
                    switch (order)
                    {
                        case ByteOrders.High_Reg_High_Byte:
                        case ByteOrders.Wago:
                            _bytes4[0] = (byte)(response_registers[1] % 256);
                            _bytes4[1] = (byte)(response_registers[1] / 256);
                            _bytes4[2] = (byte)(response_registers[0] % 256);
                            _bytes4[3] = (byte)(response_registers[0] / 256);
                            break;
                        case ByteOrders.Low_Reg_High_Byte:
                            _bytes4[0] = (byte)(response_registers[0] % 256);
                            _bytes4[1] = (byte)(response_registers[0] / 256);
                            _bytes4[2] = (byte)(response_registers[1] % 256);
                            _bytes4[3] = (byte)(response_registers[1] / 256);
                            break;
                        case ByteOrders.High_Reg_Low_Byte:
                            _bytes4[0] = (byte)(response_registers[1] / 256);
                            _bytes4[1] = (byte)(response_registers[1] % 256);
                            _bytes4[2] = (byte)(response_registers[0] / 256);
                            _bytes4[3] = (byte)(response_registers[0] % 256);
                            break;
                        case ByteOrders.Low_Reg_Low_Byte:
                            _bytes4[0] = (byte)(response_registers[0] / 256);
                            _bytes4[1] = (byte)(response_registers[0] % 256);
                            _bytes4[2] = (byte)(response_registers[1] / 256);
                            _bytes4[3] = (byte)(response_registers[1] % 256);
                            break;
                    }
                    if (signed)
                    {
                        value = (DoubleN)System.BitConverter.ToInt32(_bytes4, 0);
                    }
                    else
                    {
                        value = (DoubleN)System.BitConverter.ToUInt32(_bytes4, 0);
                    }
                    if (trace)
                    {
                        LogMfc.TraceBytes(_bytes4, "Decode_Integer");
                    }
                    break;
                case DataTypes.Float:
                    // Uses the same word and byte arrangement as Integer, then reads the bytes as
                    // an IEEE single: registers {0x3F80, 0x0000} with High_Reg_High_Byte give 1.0.
                    switch (order)
                    {
                        case ByteOrders.High_Reg_High_Byte:
                        case ByteOrders.Wago:
                            _bytes4[0] = (byte)(response_registers[1] % 256);
                            _bytes4[1] = (byte)(response_registers[1] / 256);
                            _bytes4[2] = (byte)(response_registers[0] % 256);
                            _bytes4[3] = (byte)(response_registers[0] / 256);
                            break;
                        case ByteOrders.Low_Reg_High_Byte:
                            _bytes4[0] = (byte)(response_registers[0] % 256);
                            _bytes4[1] = (byte)(response_registers[0] / 256);
                            _bytes4[2] = (byte)(response_registers[1] % 256);
                            _bytes4[3] = (byte)(response_registers[1] / 256);
                            break;
                        case ByteOrders.High_Reg_Low_Byte:
                            _bytes4[0] = (byte)(response_registers[1] / 256);
                            _bytes4[1] = (byte)(response_registers[1] % 256);
                            _bytes4[2] = (byte)(response_registers[0] / 256);
                            _bytes4[3] = (byte)(response_registers[0] % 256);
                            break;
                        case ByteOrders.Low_Reg_Low_Byte:
                            _bytes4[0] = (byte)(response_registers[0] / 256);
                            _bytes4[1] = (byte)(response_registers[0] % 256);
                            _bytes4[2] = (byte)(response_registers[1] / 256);
                            _bytes4[3] = (byte)(response_registers[1] % 256);
                            break;
                    }
                    value = (DoubleN)System.BitConverter.ToSingle(_bytes4, 0);
                    if (trace)
                    {
                        LogMfc.TraceBytes(_bytes4, "Decode_Integer");
                    }
                    break;
                case DataTypes.Integer64:
                    // Uses four registers: register 0 is most significant for High_Reg_High_Byte
                    // and Wago and least significant for Low_Reg_High_Byte. The *_Low_Byte
                    // variants again swap the bytes within each register.
                    switch (order)
                    {
                        case ByteOrders.High_Reg_High_Byte:
                        case ByteOrders.Wago:
                            _bytes8[0] = (byte)(response_registers[3] % 256);
                            _bytes8[1] = (byte)(response_registers[3] / 256);
                            _bytes8[2] = (byte)(response_registers[2] % 256);
                            _bytes8[3] = (byte)(response_registers[2] / 256);
                            _bytes8[4] = (byte)(response_registers[1] % 256);
                            _bytes8[5] = (byte)(response_registers[1] / 256);
                            _bytes8[6] = (byte)(response_registers[0] % 256);
                            _bytes8[7] = (byte)(response_registers[0] / 256);
                            break;
                        case ByteOrders.Low_Reg_High_Byte:
                            _bytes8[0] = (byte)(response_registers[0] % 256);
                            _bytes8[1] = (byte)(response_registers[0] / 256);
                            _bytes8[2] = (byte)(response_registers[1] % 256);
                            _bytes8[3] = (byte)(response_registers[1] / 256);
                            _bytes8[4] = (byte)(response_registers[2] % 256);
                            _bytes8[5] = (byte)(response_registers[2] / 256);
                            _bytes8[6] = (byte)(response_registers[3] % 256);
                            _bytes8[7] = (byte)(response_registers[3] / 256);
                            break;
                        case ByteOrders.High_Reg_Low_Byte:
                            _bytes8[0] = (byte)(response_registers[3] / 256);
                            _bytes8[1] = (byte)(response_registers[3] % 256);
                            _bytes8[2] = (byte)(response_registers[2] / 256);
                            _bytes8[3] = (byte)(response_registers[2] % 256);
                            _bytes8[4] = (byte)(response_registers[1] / 256);
                            _bytes8[5] = (byte)(response_registers[1] % 256);
                            _bytes8[6] = (byte)(response_registers[0] / 256);
                            _bytes8[7] = (byte)(response_registers[0] % 256);
                            break;
                        case ByteOrders.Low_Reg_Low_Byte:
                            _bytes8[0] = (byte)(response_registers[0] / 256);
                            _bytes8[1] = (byte)(response_registers[0] % 256);
                            _bytes8[2] = (byte)(response_registers[1] / 256);
                            _bytes8[3] = (byte)(response_registers[1] % 256);
                            _bytes8[4] = (byte)(response_registers[2] / 256);
                            _bytes8[5] = (byte)(response_registers[2] % 256);
                            _bytes8[6] = (byte)(response_registers[3] / 256);
                            _bytes8[7] = (byte)(response_registers[3] % 256);
                            break;
                    }
                    if (signed)
                    {
                        value = (DoubleN)System.BitConverter.ToInt64(_bytes8, 0);
                    }
                    else
                    {
                        value = (DoubleN)System.BitConverter.ToUInt64(_bytes8, 0);
                    }
                    if (trace)
                    {
                        LogMfc.TraceBytes(_bytes8, "Decode_Integer64");
                    }
                    break;
                case DataTypes.Float64:
                    // Uses the same arrangement as Integer64, then reads the bytes as an IEEE
                    // double.
                    switch (order)
                    {
                        case ByteOrders.High_Reg_High_Byte:
                        case ByteOrders.Wago:
                            _bytes8[0] = (byte)(response_registers[3] % 256);
                            _bytes8[1] = (byte)(response_registers[3] / 256);
                            _bytes8[2] = (byte)(response_registers[2] % 256);
                            _bytes8[3] = (byte)(response_registers[2] / 256);
                            _bytes8[4] = (byte)(response_registers[1] % 256);
                            _bytes8[5] = (byte)(response_registers[1] / 256);
                            _bytes8[6] = (byte)(response_registers[0] % 256);
                            _bytes8[7] = (byte)(response_registers[0] / 256);
                            break;
                        case ByteOrders.Low_Reg_High_Byte:
                            _bytes8[0] = (byte)(response_registers[0] % 256);
                            _bytes8[1] = (byte)(response_registers[0] / 256);
                            _bytes8[2] = (byte)(response_registers[1] % 256);
                            _bytes8[3] = (byte)(response_registers[1] / 256);
                            _bytes8[4] = (byte)(response_registers[2] % 256);
                            _bytes8[5] = (byte)(response_registers[2] / 256);
                            _bytes8[6] = (byte)(response_registers[3] % 256);
                            _bytes8[7] = (byte)(response_registers[3] / 256);
                            break;
                        case ByteOrders.High_Reg_Low_Byte:
                            _bytes8[0] = (byte)(response_registers[3] / 256);
                            _bytes8[1] = (byte)(response_registers[3] % 256);
                            _bytes8[2] = (byte)(response_registers[2] / 256);
                            _bytes8[3] = (byte)(response_registers[2] % 256);
                            _bytes8[4] = (byte)(response_registers[1] / 256);
                            _bytes8[5] = (byte)(response_registers[1] % 256);
                            _bytes8[6] = (byte)(response_registers[0] / 256);
                            _bytes8[7] = (byte)(response_registers[0] % 256);
                            break;
                        case ByteOrders.Low_Reg_Low_Byte:
                            _bytes8[0] = (byte)(response_registers[0] / 256);
                            _bytes8[1] = (byte)(response_registers[0] % 256);
                            _bytes8[2] = (byte)(response_registers[1] / 256);
                            _bytes8[3] = (byte)(response_registers[1] % 256);
                            _bytes8[4] = (byte)(response_registers[2] / 256);
                            _bytes8[5] = (byte)(response_registers[2] % 256);
                            _bytes8[6] = (byte)(response_registers[3] / 256);
                            _bytes8[7] = (byte)(response_registers[3] % 256);
                            break;
                    }

                    value = (DoubleN)System.BitConverter.ToDouble(_bytes8, 0);
                    if (trace)
                    {
                        LogMfc.TraceBytes(_bytes8, "Decode_Integer64");
                    }
                    break;

                // Any other data type yields Invalid rather than CommunicationError, without
                // reading any register.
                default:
                    value = (DoubleN)NullReasons.Invalid;
                    break;
            }

            // With trace on, the raw registers and the decoded value are logged after the per-type
            // byte trace.
            if (trace)
            {
                LogMfc.TraceBytes(response_registers, "Decode(" + dataType.ToString() + "," + order.ToString() + "," + signed.ToString()
                        + ")=" + value.ToString());
            }

            return value;
        }

        /// <summary>
        /// Gives the number of registers each data type occupies in a multi-value response; -1 for
        /// any other type, including Byte, tells DecodeMultiValue to give up.
        /// </summary>
        private static int CalcValuesCount(DataTypes dataType)
        {
            switch (dataType)
            {
                case DataTypes.Register:

                    return 1;

                case DataTypes.Integer:
                case DataTypes.Float:

                    return 2;

                case DataTypes.Integer64:
                case DataTypes.Float64:

                    return 4;
            }
            return -1;
        }

        /// <summary>
        /// Builds a function 6 single-register write frame under the lock after switching protocol;
        /// the value goes to the native builder as given, with no byte-order handling.
        /// </summary>
        internal static void CreateWriteRegisterMessage(byte protocol, byte address, ushort registerId, ushort value, byte[] message, out uint message_length)
        {
            MonitorExt.Try2Enter(_protected, 304, 2000);
            try
            {
                AdjustProtocol(protocol);
                message_length = 0;
                message_length = ModbusStackNative.BuildWriteRequest(message, MODBUS_MAX_BUFFER_LENGTH, address, (byte)WriteFunctions.F6_Write_Single_Register, registerId, value);
            }
            finally
            {
                MonitorExt.Exit(_protected);
            }
        }

        /// <summary>
        /// Builds a function 16 frame for all of values, taking the register count from the array
        /// length; values must not be null, because its Length is read.
        /// </summary>
        internal static void CreateWriteMultiRegisterMessage(byte protocol, byte address, ushort registerId, ushort[] values, byte[] message, out uint message_length)
        {
            MonitorExt.Try2Enter(_protected, 305, 2000);
            try
            {
                AdjustProtocol(protocol);
                message_length = 0;
                message_length = ModbusStackNative.BuildWriteMultipleRequest(message, MODBUS_MAX_BUFFER_LENGTH, address, (byte)WriteFunctions.F16_Write_Multiple_Registers, registerId, values, (ushort)values.Length);
            }
            finally
            {
                MonitorExt.Exit(_protected);
            }
        }

        /// <summary>
        /// Re-initialises the native stack only when the protocol byte changes, so alternating
        /// between protocols costs one Init per switch. Callers must hold _protected, since the
        /// compare and the update of _currentProtocol are not atomic on their own.
        /// </summary>
        static void AdjustProtocol(byte protocol)
        {
            if (_currentProtocol == protocol)
            {
                return;
            }

            ModbusStackNative.Init(0, protocol);

            _currentProtocol = protocol;
        }

        #region Static methods

        /// <summary>
        /// Builds a write frame for a config-described value under the lock after switching
        /// protocol; EncodeWriteValue chooses the function and layout, and message_length stays 0
        /// when it builds nothing.
        /// </summary>
        internal static void CreateWriteMessage(byte protocol, byte address, ModbusPortConfigItem config, double value, bool trace, byte[] message, out uint message_length)
        {
            MonitorExt.Try2Enter(_protected, 302, 2000);
            try
            {
                AdjustProtocol(protocol);
                message_length = 0;
                EncodeWriteValue(protocol, address, config, value, trace, message, out message_length);
            }
            finally
            {
                MonitorExt.Exit(_protected);
            }
        }

        /// <summary>
        /// Converts value to the register layout that config.FunctionWrite needs and frames it with
        /// the native builders. Functions 5 and 6 send one 16-bit word. Function 15 sends a
        /// two-byte bit pattern and then patches the frame directly. Function 16 lays out one to
        /// four registers by data type and byte order. Any other function, or a data type or byte
        /// order with no layout, leaves fixed_message_length at 0. The layouts assume GetBytes
        /// returns little-endian bytes.
        /// </summary>
        private static void EncodeWriteValue(byte protocol, byte address, ModbusPortConfigItem config, double value, bool trace, byte[] response_message, out uint fixed_message_length)
        {
            fixed_message_length = 0;
            byte[] buf = null;
            UInt16[] ui16_data = null;

            switch (config.FunctionWrite)
            {
                case WriteFunctions.F5_Write_Coil:
                case WriteFunctions.F6_Write_Single_Register:

                    UInt16 vu16;
                    // Negative values are cast through short, so -1 is sent as 0xFFFF; other
                    // values are truncated, so 12.7 becomes 12.
                    if (value < 0)
                    {
                        vu16 = (ushort)((short)value);
                    }
                    else
                    {
                        vu16 = (UInt16)value;
                    }
                    if (trace)
                    {
                        LogMfc.Debug("write coil/register value=" + value.ToString() + ",ui16=" + vu16.ToString());
                    }
                    fixed_message_length = ModbusStackNative.BuildWriteRequest(response_message, MODBUS_MAX_BUFFER_LENGTH, address,
                                           (byte)config.FunctionWrite, (ushort)config.RegisterID, vu16);
                    break;
                case WriteFunctions.F15_Force_Multiple_Coils:

                    // Sixteen slots are allocated but only the first two carry the value's low and
                    // high bytes. config.Quantity, not the array size, sets the coil count the
                    // frame declares.
                    ui16_data = new UInt16[16];
                    buf = null;
                    if (config.Signed)
                    {
                        buf = BitConverter.GetBytes((short)value);
                    }
                    else
                    {
                        buf = BitConverter.GetBytes((ushort)value);
                    }
                    ui16_data[0] = buf[0];
                    ui16_data[1] = buf[1];
                    fixed_message_length = ModbusStackNative.BuildWriteMultipleRequest(response_message, MODBUS_MAX_BUFFER_LENGTH, address,
                                                  (byte)WriteFunctions.F15_Force_Multiple_Coils, (ushort)config.RegisterID, ui16_data, (ushort)config.Quantity);

                    // After the native build, the two data bytes are overwritten in place with the
                    // high byte first, so value 5 puts 0x00 then 0x05. For protocol 0 they sit at
                    // offsets 13 and 14 and nothing else changes. Otherwise they sit at offsets 7
                    // and 8, and the checksum over the first length-2 bytes is recomputed into
                    // offsets 9 and 10. The fixed offsets presume a frame with two data bytes.
                    if (protocol == 0)
                    {
                        response_message[13] = buf[1];
                        response_message[14] = buf[0];
                    }
                    else
                    {
                        response_message[7] = buf[1];
                        response_message[8] = buf[0];
                        byte[] xresult_crc = CrcHelper.CalculateCrc(ref response_message, (int)fixed_message_length - 2);
                        response_message[9] = xresult_crc[0];
                        response_message[10] = xresult_crc[1];
                    }
                    break;
                case WriteFunctions.F16_Write_Multiple_Registers:


                    ui16_data = null;
                    buf = null;
                    switch (config.DataType)
                    {
                        // The *_High_Byte orders send the value's high byte first, so 0x1234 goes
                        // out as 0x1234. Low_Reg_Low_Byte, High_Reg_Low_Byte and Wago swap it to
                        // 0x3412.
                        case DataTypes.Register:
                            if (config.Signed)
                            {
                                buf = BitConverter.GetBytes((short)value);
                            }
                            else
                            {
                                buf = BitConverter.GetBytes((UInt16)value);
                            }

                            switch (config.ByteOrder)
                            {
                                case ByteOrders.Low_Reg_Low_Byte:
                                case ByteOrders.Wago:
                                    ui16_data = new UInt16[] { (ushort)(buf[0] * 256 + buf[1]) };
                                    break;
                                case ByteOrders.High_Reg_Low_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[0] * 256 + buf[1]) };
                                    break;
                                case ByteOrders.Low_Reg_High_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[1] * 256 + buf[0]) };
                                    break;
                                case ByteOrders.High_Reg_High_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[1] * 256 + buf[0]) };
                                    break;
                            }
                            break;

                        case DataTypes.Integer:
                            if (config.Signed)
                            {
                                buf = BitConverter.GetBytes((int)value);
                            }
                            else
                            {
                                buf = BitConverter.GetBytes((uint)value);
                            }

                            // High_Reg_High_Byte sends the high word first, so 65538 (0x00010002)
                            // becomes {0x0001, 0x0002}; Low_Reg_High_Byte sends {0x0002, 0x0001}.
                            // The *_Low_Byte orders keep those word orders but swap bytes within
                            // each word, and Wago follows Low_Reg_Low_Byte.
                            switch (config.ByteOrder)
                            {
                                case ByteOrders.Low_Reg_Low_Byte:
                                case ByteOrders.Wago:
                                    ui16_data = new UInt16[] { (ushort)(buf[0] * 256 + buf[1]), (ushort)(buf[2] * 256 + buf[3]) };
                                    break;
                                case ByteOrders.High_Reg_Low_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[2] * 256 + buf[3]), (ushort)(buf[0] * 256 + buf[1]) };
                                    break;
                                case ByteOrders.Low_Reg_High_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[1] * 256 + buf[0]), (ushort)(buf[3] * 256 + buf[2]) };
                                    break;
                                case ByteOrders.High_Reg_High_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[3] * 256 + buf[2]), (ushort)(buf[1] * 256 + buf[0]) };
                                    break;
                            }
                            break;
                        case DataTypes.Float:
                            // Applies the same layouts as Integer to the single-precision bytes:
                            // 1.0 with High_Reg_High_Byte is sent as {0x3F80, 0x0000}, which
                            // Decode reads back as 1.0.
                            buf = BitConverter.GetBytes((float)value);

                            switch (config.ByteOrder)
                            {
                                case ByteOrders.Low_Reg_Low_Byte:
                                case ByteOrders.Wago:
                                    ui16_data = new UInt16[] { (ushort)(buf[0] * 256 + buf[1]), (ushort)(buf[2] * 256 + buf[3]) };
                                    break;
                                case ByteOrders.High_Reg_Low_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[2] * 256 + buf[3]), (ushort)(buf[0] * 256 + buf[1]) };
                                    break;
                                case ByteOrders.Low_Reg_High_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[1] * 256 + buf[0]), (ushort)(buf[3] * 256 + buf[2]) };
                                    break;
                                case ByteOrders.High_Reg_High_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[3] * 256 + buf[2]), (ushort)(buf[1] * 256 + buf[0]) };
                                    break;
                            }
                            break;
                        case DataTypes.Integer64:
                            if (config.Signed)
                            {
                                buf = BitConverter.GetBytes((Int64)value);
                            }
                            else
                            {
                                buf = BitConverter.GetBytes((UInt64)value);
                            }

                            // High_Reg_High_Byte sends the most significant word first and
                            // Low_Reg_High_Byte the least significant first. The *_Low_Byte orders
                            // and Wago keep those word orders and swap bytes within each word.
                            switch (config.ByteOrder)
                            {
                                case ByteOrders.Low_Reg_Low_Byte:
                                case ByteOrders.Wago:
                                    ui16_data = new UInt16[] { (ushort)(buf[0] * 256 + buf[1]), (ushort)(buf[2] * 256 + buf[3]),
                                                                (ushort)(buf[4] * 256 + buf[5]), (ushort)(buf[6] * 256 + buf[7])};
                                    break;
                                case ByteOrders.High_Reg_Low_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[6] * 256 + buf[7]), (ushort)(buf[4] * 256 + buf[5]),
                                                                (ushort)(buf[2] * 256 + buf[3]), (ushort)(buf[0] * 256 + buf[1])};
                                    break;
                                case ByteOrders.Low_Reg_High_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[1] * 256 + buf[0]), (ushort)(buf[3] * 256 + buf[2]),
                                                                (ushort)(buf[5] * 256 + buf[4]), (ushort)(buf[7] * 256 + buf[6])};
                                    break;
                                case ByteOrders.High_Reg_High_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[7] * 256 + buf[6]), (ushort)(buf[5] * 256 + buf[4]),
                                                                (ushort)(buf[3] * 256 + buf[2]), (ushort)(buf[1] * 256 + buf[0])};
                                    break;
                            }
                            break;
                        case DataTypes.Float64:
                            // Applies the same four-word layouts as Integer64 to the double's IEEE
                            // bytes.
                            buf = BitConverter.GetBytes((double)value);

                            switch (config.ByteOrder)
                            {
                                case ByteOrders.Low_Reg_Low_Byte:
                                case ByteOrders.Wago:
                                    ui16_data = new UInt16[] { (ushort)(buf[0] * 256 + buf[1]), (ushort)(buf[2] * 256 + buf[3]),
                                                                (ushort)(buf[4] * 256 + buf[5]), (ushort)(buf[6] * 256 + buf[7])};
                                    break;
                                case ByteOrders.High_Reg_Low_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[6] * 256 + buf[7]), (ushort)(buf[4] * 256 + buf[5]),
                                                                (ushort)(buf[2] * 256 + buf[3]), (ushort)(buf[0] * 256 + buf[1])};
                                    break;
                                case ByteOrders.Low_Reg_High_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[1] * 256 + buf[0]), (ushort)(buf[3] * 256 + buf[2]),
                                                                (ushort)(buf[5] * 256 + buf[4]), (ushort)(buf[7] * 256 + buf[6])};
                                    break;
                                case ByteOrders.High_Reg_High_Byte:
                                    ui16_data = new UInt16[] { (ushort)(buf[7] * 256 + buf[6]), (ushort)(buf[5] * 256 + buf[4]),
                                                                (ushort)(buf[3] * 256 + buf[2]), (ushort)(buf[1] * 256 + buf[0])};
                                    break;
                            }

                            break;
                    }

                    // ui16_data stays null for a data type or byte order without a layout, so no
                    // frame is built. The declared quantity is config.Quantity, not the number of
                    // words prepared.
                    if (ui16_data != null && ui16_data.Length > 0)
                    {
                        fixed_message_length = ModbusStackNative.BuildWriteMultipleRequest(response_message, MODBUS_MAX_BUFFER_LENGTH, address,
                                                    (byte)config.FunctionWrite, (ushort)config.RegisterID, ui16_data, (ushort)config.Quantity);
                    }

                    break;
            }
        }

        #endregion Static methods
    }
}
