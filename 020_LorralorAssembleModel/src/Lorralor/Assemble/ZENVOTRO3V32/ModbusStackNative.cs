/*
 * Declares cdecl P/Invoke entry points into a 64-bit native Modbus stack library. They cover API
 * version queries, initialisation, building read, single-write and multi-write request frames into
 * caller-supplied byte arrays, and decoding a received buffer into slave address, function code,
 * length and data.
 */
using System.Runtime.InteropServices;

namespace Lorralor.Assemble.ZENVOTRO3V32
{
    /// <summary>
    /// Aufrufe der nativen Modbus-Stack-Bibliothek
    /// </summary>
    internal sealed class ModbusStackNative
    {
        [DllImport("CASModbusStack_x64_Release.dll", EntryPoint = "ModbusStack_GetAPIMajorVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetApiMajorVersion();

        [DllImport("CASModbusStack_x64_Release.dll", EntryPoint = "ModbusStack_GetAPIMinorVersion", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetApiMinorVersion();

        /// <summary>
        /// Each Build call receives the target array and its length separately, so bufferLength
        /// must not exceed buffer.Length; the uint result is returned uninterpreted.
        /// </summary>
        [DllImport("CASModbusStack_x64_Release.dll", EntryPoint = "ModbusStack_BuildReadRequest", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint BuildReadRequest(byte[] buffer, ushort bufferLength, byte slaveAddress, byte function, ushort startingAddress, ushort length);

        [DllImport("CASModbusStack_x64_Release.dll", EntryPoint = "ModbusStack_BuildWriteRequest", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint BuildWriteRequest(byte[] buffer, ushort bufferLength, byte slaveAddress, byte function, ushort startingAddress, ushort value);

        [DllImport("CASModbusStack_x64_Release.dll", EntryPoint = "ModbusStack_BuildWriteMultipleRequest", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint BuildWriteMultipleRequest(byte[] buffer, ushort bufferLength, byte slaveAddress, byte function, ushort startingAddress, ushort[] values, ushort length);

        /// <summary>
        /// The pointer parameters require an unsafe context, so callers pass addresses of local
        /// byte and ushort variables to receive slave address, function code and length, while data
        /// is a managed array passed with dataSize.
        /// </summary>
        [DllImport("CASModbusStack_x64_Release.dll", EntryPoint = "ModbusStack_DecodeResponse", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe uint DecodeResponse(byte[] buffer, ushort bufferLength, byte* slaveAddress, byte* function, ushort* length, ushort[] data, byte dataSize);

        [DllImport("CASModbusStack_x64_Release.dll", EntryPoint = "ModbusStack_init", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint Init(ushort type, byte slaveAddress);
    }
}
