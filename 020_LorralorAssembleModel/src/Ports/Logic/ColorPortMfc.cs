using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Colour as one number 0xWWRRGGBB (ColorPortTypes): INRGB puts Red, Green, Blue and White
    /// (0..255 each) together on Current, INWORD passes Word on; INCUR and CUR2RGBW split Word into
    /// Red, Green, Blue (and White) and show it on Current.
    /// </summary>
    public class ColorPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Red = 11,
            Green = 12,
            Blue = 13,
            White = 14,
            Word = 15
        }

        public PortConnector Red, Green, Blue, White, Word;

        private const byte SERIALIZE_VERSION = 1;

        public ColorPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Color)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, uint.MaxValue));
            Red = Channel(Connectors.Red);
            Green = Channel(Connectors.Green);
            Blue = Channel(Connectors.Blue);
            White = Channel(Connectors.White);
            Word = new PortConnector(this, (byte)Connectors.Word, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, uint.MaxValue));
            ConnectorList.Add(Current);
            ConnectorList.Add(Red);
            ConnectorList.Add(Green);
            ConnectorList.Add(Blue);
            ConnectorList.Add(White);
            ConnectorList.Add(Word);
            ConfigChanged += OnConfigChanged;
        }

        private PortConnector Channel(Connectors id)
        {
            return new PortConnector(this, (byte)id, true, true, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 255));
        }

        private void OnConfigChanged(object sender)
        {
            ComputeResult();
        }

        public override void Dispose()
        {
            ConfigChanged -= OnConfigChanged;
            DisposeConnector(ref Red);
            DisposeConnector(ref Green);
            DisposeConnector(ref Blue);
            DisposeConnector(ref White);
            DisposeConnector(ref Word);
            base.Dispose();
        }

        private bool Splits
        {
            get { return ConfigType == (byte)ColorPortTypes.INCUR || ConfigType == (byte)ColorPortTypes.CUR2RGBW; }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (Splits ? connector == Word : connector == Red || connector == Green || connector == Blue || connector == White || connector == Word)
                    ComputeResult();
            }
            catch (Exception exc)
            {
                MsgMfc.SendCVCException(connector, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        private static uint Byte(PortConnector channel)
        {
            return (uint)Math.Min(Math.Max(channel.Value.GetValueOrDefault(0d), 0d), 255d);
        }

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI)
                    return;
                if (ConfigType == (byte)ColorPortTypes.INRGB)
                {
                    Current.Value = (double)((Byte(White) << 24) | (Byte(Red) << 16) | (Byte(Green) << 8) | Byte(Blue));
                    return;
                }
                if (!Word.Value.HasValue || Word.Value.IsString)
                {
                    Current.Value = NullReasons.NullOutInvalid;
                    return;
                }
                uint word = (uint)Word.Value.Value;
                Current.Value = (double)word;
                if (Splits)
                {
                    Red.Value = (double)((word >> 16) & 0xff);
                    Green.Value = (double)((word >> 8) & 0xff);
                    Blue.Value = (double)(word & 0xff);
                    White.Value = (double)(word >> 24);
                }
            }
            catch (Exception exc)
            {
                MsgMfc.SendCRException(this, exc);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SERIALIZE_VERSION);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte version = (byte)stream.ReadByte();
            if (version != SERIALIZE_VERSION)
                throw new NotSupportedException("ColorPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
