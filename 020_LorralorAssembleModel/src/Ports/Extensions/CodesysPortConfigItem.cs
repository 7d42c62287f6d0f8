using Lorralor.Assemble.Model.Communication.Codesys;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    /// <summary>
    /// One variable of a CODESYS controller; IsInput/IsOutput are the directions of its
    /// connector (written by the logic / read into the logic). FieldLength is the length of a
    /// string variable.
    /// </summary>
    public class CodesysPortConfigItem
    {
        public string Name = string.Empty;
        public CodesysDataTypes DataType = CodesysDataTypes.Int;
        public ushort FieldLength;
        public double Min;
        public double Max = 100;
        public byte DecimalPlaces;
        public uint Divisor = 1;
        public bool IsInput;
        public bool IsOutput = true;
    }
}
