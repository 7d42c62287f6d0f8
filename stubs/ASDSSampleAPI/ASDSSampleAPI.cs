// Stand-in for the native BACnet stack wrapper ASDSSampleAPI: a plain stand-in, as the BACnet
// devices behind it are not rebuilt. It keeps the settings and the transport callback it is
// given; it encodes no requests (every encoder answers length 0, which the callers report as a
// failed request) and decodes no telegrams (no XML is handed back).
using System;

public static class ASDSSampleAPI
{
    public unsafe delegate bool MessageSend(IntPtr socketInformation, byte* hostAddress, byte remoteAddrLen, byte* pcsData, ushort dataLen, bool aMulticast);

    private const int API_SUCCESS = 1;

    private static MessageSend _transport;
    private static uint _network;
    private static uint _device;

    public static int SetTransportLayer(MessageSend send)
    {
        _transport = send;
        return send == null ? 0 : API_SUCCESS;
    }

    public static void SetOurNetworkNumber(uint network)
    {
        _network = network;
    }

    public static int SetDevice(uint deviceInstance)
    {
        _device = deviceInstance;
        return API_SUCCESS;
    }

    public static ushort BindMe(ushort network, byte[] destination, int destinationLength, IntPtr buffer, ushort bufferLength, uint deviceId, uint port, int invokeId)
    {
        return 0;
    }

    public static ushort Analog_Value_Write(ushort network, byte[] destination, int destinationLength, IntPtr buffer, ushort bufferLength, uint objectType, uint deviceId, int invokeId, byte tag, uint value)
    {
        return 0;
    }

    public static ushort Binary_Value_Write(ushort network, byte[] destination, int destinationLength, IntPtr buffer, ushort bufferLength, uint objectType, uint deviceId, int invokeId, byte tag, uint value)
    {
        return 0;
    }

    public static ushort Int_Value_Write(ushort network, byte[] destination, int destinationLength, IntPtr buffer, ushort bufferLength, uint objectType, uint deviceId, int invokeId, byte tag, int value)
    {
        return 0;
    }

    public static ushort Real_Value_Write(ushort network, byte[] destination, int destinationLength, IntPtr buffer, ushort bufferLength, uint objectType, uint deviceId, int invokeId, byte tag, float value)
    {
        return 0;
    }

    public static void UDP_Input(byte[] data, ushort length, byte[] sourceAddress, int sourceAddressLength)
    {
    }

    public static uint NPDU_Handler(byte[] data, ushort length, byte[] xml, ushort xmlLength)
    {
        return 0;
    }
}
