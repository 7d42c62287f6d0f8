/*
 * Routes each call to one of two P/Invoke classes, NativeMethods64 or NativeMethods32, by testing
 * Environment.Is64BitProcess. That value cannot change while the process runs, so every wrapper in
 * one run reaches the same library. The wrappers cover version queries, callback registration,
 * adding devices, objects and properties, building read and write requests into unmanaged buffers,
 * and passing received messages in. Each returns the native uint or ushort result unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace Lorralor.Assemble.ZENVOTRO3V32
{
    /// <summary>
    /// Leitet Aufrufe je nach Prozessarchitektur an die 64- oder 32-Bit-Stackbibliothek weiter
    /// </summary>
    internal static class NativeStack
    {
        /// <summary>
        /// Returns one of two fixed labels chosen by the same bitness test as every wrapper here,
        /// so it reports which native class the calls reach.
        /// </summary>
        internal static string LibraryName()
        {
            if (Environment.Is64BitProcess)
                return "NATIVE_STACK_X64";
            return "NATIVE_STACK_X86";
        }

        /// <summary>
        /// The version getters query only the library matching the current bitness; a 64-bit
        /// process never touches the 32-bit one, so its version cannot be read from here.
        /// </summary>
        internal static uint GetVersionMajor()
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.GetVersionMajor();
            return NativeMethods32.GetVersionMajor();
        }

        internal static uint GetVersionMinor()
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.GetVersionMinor();
            return NativeMethods32.GetVersionMinor();
        }

        internal static uint GetVersionPatch()
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.GetVersionPatch();
            return NativeMethods32.GetVersionPatch();
        }

        /// <summary>
        /// The marshaller turns the delegate into a function pointer but does not keep the delegate
        /// alive after this call, so the caller must hold its own reference while native code may
        /// invoke it, or the garbage collector can reclaim it.
        /// </summary>
        internal static uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] MessageCallback callback)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RegisterCallback(callback);
            return NativeMethods32.RegisterCallback(callback);
        }

        /// <summary>
        /// The two ProcessMessage overloads differ only in addressLength's type, chosen by the
        /// argument's static type. A plain int literal such as 6 converts to both, and this byte
        /// overload wins because byte converts implicitly to ushort but not the reverse.
        /// </summary>
        internal static uint ProcessMessage(byte[] message, ushort messageLength, byte[] address, byte addressLength)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.ProcessMessage(message, messageLength, address, addressLength);
            return NativeMethods32.ProcessMessage(message, messageLength, address, addressLength);
        }

        internal static uint ProcessMessage(byte[] message, ushort messageLength, byte[] address, ushort addressLength)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.ProcessMessage(message, messageLength, address, addressLength);
            return NativeMethods32.ProcessMessage(message, messageLength, address, addressLength);
        }

        /// <summary>
        /// The result code is not checked here, so detecting a failed registration is left to the
        /// caller.
        /// </summary>
        internal static uint AddDevice(uint deviceInstance)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.AddDevice(deviceInstance);
            return NativeMethods32.AddDevice(deviceInstance);
        }

        internal static uint RemoveDevice(uint deviceInstance)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RemoveDevice(deviceInstance);
            return NativeMethods32.RemoveDevice(deviceInstance);
        }

        /// <summary>
        /// Objects are named by device instance, object type and object instance, the same first
        /// three arguments every value callback below receives.
        /// </summary>
        internal static uint AddObject(uint deviceInstance, uint objectType, uint objectInstance)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.AddObject(deviceInstance, objectType, objectInstance);
            return NativeMethods32.AddObject(deviceInstance, objectType, objectInstance);
        }

        /// <summary>
        /// As with MessageCallback, the overload is picked by the delegate's static type, and the
        /// caller must keep the delegate referenced.
        /// </summary>
        internal static uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] GetFloatValueCallback callback)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RegisterCallback(callback);
            return NativeMethods32.RegisterCallback(callback);
        }

        internal static uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] GetStringValueCallback callback)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RegisterCallback(callback);
            return NativeMethods32.RegisterCallback(callback);
        }

        /// <summary>
        /// The caller allocates the unmanaged buffer and sizes it with bufferLength. The four
        /// BuildWriteRequest overloads differ only in value's type, so the argument decides which
        /// native function is reached: 20 picks int, 20f float, 20u uint.
        /// </summary>
        internal static ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, float value)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.BuildWriteRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property, priority, value);
            return NativeMethods32.BuildWriteRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property, priority, value);
        }

        internal static ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, int value)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.BuildWriteRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property, priority, value);
            return NativeMethods32.BuildWriteRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property, priority, value);
        }

        internal static ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, uint value)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.BuildWriteRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property, priority, value);
            return NativeMethods32.BuildWriteRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property, priority, value);
        }

        /// <summary>
        /// A bool argument reaches only this overload, because bool has no implicit conversion to
        /// any numeric type.
        /// </summary>
        internal static ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, bool value)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.BuildWriteRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property, priority, value);
            return NativeMethods32.BuildWriteRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property, priority, value);
        }

        /// <summary>
        /// A separate name is needed because the uint BuildWriteRequest overload already has this
        /// exact parameter list; the same uint value goes through a different native call depending
        /// on which name is used.
        /// </summary>
        internal static ushort BuildWriteEnumeratedRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, uint value)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.BuildWriteEnumeratedRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property, priority, value);
            return NativeMethods32.BuildWriteEnumeratedRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property, priority, value);
        }

        /// <summary>
        /// Reads carry no priority or value, only the object triple and property number.
        /// </summary>
        internal static ushort BuildReadRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.BuildReadRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property);
            return NativeMethods32.BuildReadRequest(invokeId, address, addressLength, buffer, bufferLength, objectType, objectInstance, property);
        }

        internal static uint EnableProperty(uint deviceInstance, uint objectType, uint objectInstance, ushort property)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.EnableProperty(deviceInstance, objectType, objectInstance, property);
            return NativeMethods32.EnableProperty(deviceInstance, objectType, objectInstance, property);
        }

        internal static uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] SetFloatValueCallback callback)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RegisterCallback(callback);
            return NativeMethods32.RegisterCallback(callback);
        }

        internal static uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] SetDoubleValueCallback callback)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RegisterCallback(callback);
            return NativeMethods32.RegisterCallback(callback);
        }

        internal static uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] SetBoolValueCallback callback)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RegisterCallback(callback);
            return NativeMethods32.RegisterCallback(callback);
        }

        internal static uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] GetIndexedUIntValueCallback callback)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RegisterCallback(callback);
            return NativeMethods32.RegisterCallback(callback);
        }

        internal static uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] GetDoubleValueCallback callback)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RegisterCallback(callback);
            return NativeMethods32.RegisterCallback(callback);
        }

        internal static uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] GetBoolValueCallback callback)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RegisterCallback(callback);
            return NativeMethods32.RegisterCallback(callback);
        }

        internal static uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] GetUIntValueCallback callback)
        {
            if (Environment.Is64BitProcess)
                return NativeMethods64.RegisterCallback(callback);
            return NativeMethods32.RegisterCallback(callback);
        }

        /// <summary>
        /// Getters return their value through a pointer, and pointer parameters require the unsafe
        /// modifier; the bool return is the callback's result to native code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate bool GetDoubleValueCallback(uint deviceInstance, uint objectType, uint objectInstance, uint property, double* value);

        /// <summary>
        /// Setters receive the value directly, together with a byte useArrayIndex flag and an
        /// arrayIndex.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SetDoubleValueCallback(uint deviceInstance, uint objectType, uint objectInstance, uint property, byte useArrayIndex, uint arrayIndex, double value);

        /// <summary>
        /// The value arrives as raw memory with a pointer to its length, so text must be copied in
        /// by hand, for example with Marshal.Copy.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate bool GetStringValueCallback(uint deviceInstance, uint objectType, uint objectInstance, uint property, IntPtr value, ushort* valueLength);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SetBoolValueCallback(uint deviceInstance, uint objectType, uint objectInstance, uint property, byte useArrayIndex, uint arrayIndex, bool value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate bool GetFloatValueCallback(uint deviceInstance, uint objectType, uint objectInstance, uint property, float* value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate bool GetBoolValueCallback(uint deviceInstance, uint objectType, uint objectInstance, uint property, bool* value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate bool GetUIntValueCallback(uint deviceInstance, uint objectType, uint objectInstance, uint property, uint* value);

        /// <summary>
        /// Message and address point into native memory; copy messageLength and addressLength bytes
        /// into managed arrays before keeping them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate bool MessageCallback(IntPtr connection, byte* message, byte messageLength, byte* address, ushort addressLength, bool broadcast);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool SetFloatValueCallback(uint deviceInstance, uint objectType, uint objectInstance, uint property, byte useArrayIndex, uint arrayIndex, float value);

        /// <summary>
        /// Here arrayIndex comes after the value pointer, while in the setters it precedes the
        /// value; the order must match the native signature exactly.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public unsafe delegate bool GetIndexedUIntValueCallback(uint deviceInstance, uint objectType, uint objectInstance, uint property, byte useArrayIndex, uint* value, uint arrayIndex);
    }
}
