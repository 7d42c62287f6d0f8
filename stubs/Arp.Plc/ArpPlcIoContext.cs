// Stand-in for the PLCnext Arp process-data library: one I/O context per process variable of the
// controller's Axioline bus. The controller is a device host, so the process image lives in memory.
using System;
using System.Collections.Generic;

/// <summary>
/// Kinds of process data a context stands for.
/// </summary>
public enum ArpPlcDataTypes
{
    PLC_PD_NONE,
    PLC_PD_STRUCTURE_DI,
    PLC_PD_STRUCTURE_DI32,
    PLC_PD_STRUCTURE_AI,
    PLC_PD_STRUCTURE_RTDX,
    PLC_PD_STRUCTURE_CTU,
    PLC_PD_OCTET_STRING
}

/// <summary>
/// A named process variable. Values are kept raw, per name, in the process image, and read and
/// written scaled: the raw range inpMin..inpMax maps linearly onto outMin..outMax (a plain bit or
/// counter has no raw range and is taken as it is).
/// </summary>
public class ArpPlcIoContext
{
    private static readonly Dictionary<string, double> ProcessImage = new Dictionary<string, double>();
    private readonly double _inpMin, _inpMax, _outMin, _outMax;
    private readonly bool _scaled;

    /// <summary>
    /// A bit or plain value; outMin..outMax is its range.
    /// </summary>
    public ArpPlcIoContext(string name, IntPtr plc, IntPtr data, IntPtr type, double outMin, double outMax)
    {
        Name = name;
        DataType = ArpPlcDataTypes.PLC_PD_NONE;
        _outMin = outMin;
        _outMax = outMax;
    }

    public ArpPlcIoContext(string name, IntPtr plc, IntPtr data, ArpPlcDataTypes dataType, int byteLen, int bitLen, double inpMin, double inpMax, double outMin, double outMax)
    {
        Name = name;
        DataType = dataType;
        ByteLength = byteLen;
        BitLength = bitLen;
        _inpMin = inpMin;
        _inpMax = inpMax;
        _outMin = outMin;
        _outMax = outMax;
        _scaled = inpMax != inpMin;
    }

    public ArpPlcIoContext(string name, IntPtr plc, IntPtr data, ArpPlcDataTypes dataType, int bitLen, int byteLen, bool isSigned)
    {
        Name = name;
        DataType = dataType;
        ByteLength = byteLen;
        BitLength = bitLen;
        IsSigned = isSigned;
    }

    public string Name { get; }

    public ArpPlcDataTypes DataType { get; }

    public int ByteLength { get; }

    public int BitLength { get; }

    public bool IsSigned { get; }

    /// <summary>
    /// An octet string of a serial module (request or response of a bus tunnel).
    /// </summary>
    public bool IsComPort => DataType == ArpPlcDataTypes.PLC_PD_OCTET_STRING;

    /// <summary>
    /// Raw values from 0x8000 up are the module's error codes (overrange, open circuit...).
    /// </summary>
    public bool Check8000 { get; set; }

    /// <summary>
    /// The response context of a request context.
    /// </summary>
    public ArpPlcIoContext Inp { get; set; }

    /// <summary>
    /// The request context of a response context.
    /// </summary>
    public ArpPlcIoContext Out { get; set; }

    /// <summary>
    /// The reset input of a counter.
    /// </summary>
    public ArpPlcIoContext Reset { get; set; }

    /// <summary>
    /// Milliseconds a bus tunnel waits for its answer.
    /// </summary>
    public int Timeout { get; set; }

    public long LastReadTicks { get; set; }

    /// <summary>
    /// The scaled value; status 0, or the raw error code with NaN when Check8000 finds one.
    /// </summary>
    public double GetAsDouble(out int status)
    {
        double raw;
        lock (ProcessImage)
        {
            ProcessImage.TryGetValue(Name, out raw);
        }
        status = 0;
        if (Check8000 && (ushort)raw >= 0x8000)
        {
            status = (ushort)raw;
            return double.NaN;
        }
        return _scaled ? _outMin + (raw - _inpMin) * (_outMax - _outMin) / (_inpMax - _inpMin) : raw;
    }

    /// <summary>
    /// Writes the value, turned back into its raw form.
    /// </summary>
    public void SetAsDouble(double value)
    {
        double raw = _scaled ? _inpMin + (value - _outMin) * (_inpMax - _inpMin) / (_outMax - _outMin) : value;
        lock (ProcessImage)
        {
            ProcessImage[Name] = Math.Round(raw);
        }
    }
}
