using System;
using System.Runtime.InteropServices;

namespace Lorralor.Assemble.ZENVOTRO3V32
{
    /// <summary>
    /// The entry points of the 64-bit native stack, in the library NativeStack.LibraryName names.
    /// The library's export names are not known: they are those of the methods, with one
    /// Register...Callback and one BuildWrite...Request export per delegate and value type.
    /// </summary>
    internal static class NativeMethods64
    {
        private const string Library = "NATIVE_STACK_X64";

        [DllImport(Library, EntryPoint = "GetVersionMajor", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint GetVersionMajor();

        [DllImport(Library, EntryPoint = "GetVersionMinor", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint GetVersionMinor();

        [DllImport(Library, EntryPoint = "GetVersionPatch", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint GetVersionPatch();

        [DllImport(Library, EntryPoint = "ProcessMessage", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint ProcessMessage(byte[] message, ushort messageLength, byte[] address, byte addressLength);

        [DllImport(Library, EntryPoint = "ProcessMessage", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint ProcessMessage(byte[] message, ushort messageLength, byte[] address, ushort addressLength);

        [DllImport(Library, EntryPoint = "AddDevice", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint AddDevice(uint deviceInstance);

        [DllImport(Library, EntryPoint = "RemoveDevice", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RemoveDevice(uint deviceInstance);

        [DllImport(Library, EntryPoint = "AddObject", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint AddObject(uint deviceInstance, uint objectType, uint objectInstance);

        [DllImport(Library, EntryPoint = "EnableProperty", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint EnableProperty(uint deviceInstance, uint objectType, uint objectInstance, ushort property);

        [DllImport(Library, EntryPoint = "BuildReadRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildReadRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property);

        [DllImport(Library, EntryPoint = "BuildWriteEnumeratedRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildWriteEnumeratedRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, uint value);

        [DllImport(Library, EntryPoint = "BuildWriteRealRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, float value);

        [DllImport(Library, EntryPoint = "BuildWriteSignedRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, int value);

        [DllImport(Library, EntryPoint = "BuildWriteUnsignedRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, uint value);

        [DllImport(Library, EntryPoint = "BuildWriteBooleanRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, [MarshalAs(UnmanagedType.I1)] bool value);

        [DllImport(Library, EntryPoint = "RegisterMessageCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.MessageCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetFloatValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetFloatValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetStringValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetStringValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterSetFloatValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.SetFloatValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterSetDoubleValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.SetDoubleValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterSetBoolValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.SetBoolValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetIndexedUIntValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetIndexedUIntValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetDoubleValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetDoubleValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetBoolValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetBoolValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetUIntValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetUIntValueCallback callback);
    }

    /// <summary>
    /// The same entry points in the 32-bit native stack.
    /// </summary>
    internal static class NativeMethods32
    {
        private const string Library = "NATIVE_STACK_X86";

        [DllImport(Library, EntryPoint = "GetVersionMajor", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint GetVersionMajor();

        [DllImport(Library, EntryPoint = "GetVersionMinor", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint GetVersionMinor();

        [DllImport(Library, EntryPoint = "GetVersionPatch", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint GetVersionPatch();

        [DllImport(Library, EntryPoint = "ProcessMessage", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint ProcessMessage(byte[] message, ushort messageLength, byte[] address, byte addressLength);

        [DllImport(Library, EntryPoint = "ProcessMessage", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint ProcessMessage(byte[] message, ushort messageLength, byte[] address, ushort addressLength);

        [DllImport(Library, EntryPoint = "AddDevice", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint AddDevice(uint deviceInstance);

        [DllImport(Library, EntryPoint = "RemoveDevice", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RemoveDevice(uint deviceInstance);

        [DllImport(Library, EntryPoint = "AddObject", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint AddObject(uint deviceInstance, uint objectType, uint objectInstance);

        [DllImport(Library, EntryPoint = "EnableProperty", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint EnableProperty(uint deviceInstance, uint objectType, uint objectInstance, ushort property);

        [DllImport(Library, EntryPoint = "BuildReadRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildReadRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property);

        [DllImport(Library, EntryPoint = "BuildWriteEnumeratedRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildWriteEnumeratedRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, uint value);

        [DllImport(Library, EntryPoint = "BuildWriteRealRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, float value);

        [DllImport(Library, EntryPoint = "BuildWriteSignedRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, int value);

        [DllImport(Library, EntryPoint = "BuildWriteUnsignedRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, uint value);

        [DllImport(Library, EntryPoint = "BuildWriteBooleanRequest", CallingConvention = CallingConvention.Cdecl)]
        internal static extern ushort BuildWriteRequest(ushort invokeId, byte[] address, byte addressLength, IntPtr buffer, ushort bufferLength, uint objectType, uint objectInstance, ushort property, byte priority, [MarshalAs(UnmanagedType.I1)] bool value);

        [DllImport(Library, EntryPoint = "RegisterMessageCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.MessageCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetFloatValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetFloatValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetStringValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetStringValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterSetFloatValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.SetFloatValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterSetDoubleValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.SetDoubleValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterSetBoolValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.SetBoolValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetIndexedUIntValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetIndexedUIntValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetDoubleValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetDoubleValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetBoolValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetBoolValueCallback callback);

        [DllImport(Library, EntryPoint = "RegisterGetUIntValueCallback", CallingConvention = CallingConvention.Cdecl)]
        internal static extern uint RegisterCallback([MarshalAs(UnmanagedType.FunctionPtr)] NativeStack.GetUIntValueCallback callback);
    }
}
