using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    /// <summary>
    /// Text selection: Index (1 for the first) picks one of the texts 32 and up (ConnectorCount of
    /// them) for Current. With Write and ReadWriteEvent a text written to Current from outside is
    /// stored in the selected text; the Event kinds toggle Changed on each new text.
    /// </summary>
    public class TextPortMfc : LogicPortBaseMfc, ISerializeMfc
    {
        public enum Connectors : byte
        {
            Current = 1,
            Index = 11,
            Changed = 12,
            FirstText = 32
        }

        public PortConnector Index, Changed;
        public PortConnector[] Texts = new PortConnector[0];

        private const byte SERIALIZE_VERSION = 1;

        public TextPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Text)
        {
            Current = new PortConnector(this, (byte)Connectors.Current, true, true, PortConnectorValueTypes.String);
            Index = new PortConnector(this, (byte)Connectors.Index, true, false, new PortConnectorValues(PortConnectorValueTypes.Number, 0, 0, 16));
            Index.Value = 1d;
            Index.IsImportantForLogic = true;
            Changed = new PortConnector(this, (byte)Connectors.Changed, false, true, PortConnectorValueTypes.Boolean);
            Changed.CanChangeLimits = false;
            ConnectorList.Add(Current);
            ConnectorList.Add(Index);
            ConnectorList.Add(Changed);
            ConnectorCountChanged += OnConnectorCountChanged;
            ConnectorCount = 2;
            OnConnectorCountChanged(this);
        }

        private PortConnector CreateText(int index)
        {
            var text = new PortConnector(this, (byte)((byte)Connectors.FirstText + index), false, false, PortConnectorValueTypes.String);
            text.Value = new DoubleN(string.Empty);
            text.Send2Flash = true;
            return text;
        }

        private void OnConnectorCountChanged(object sender)
        {
            ManageMultiPortConnector(ref Texts, CreateText);
        }

        public override void Dispose()
        {
            ConnectorCountChanged -= OnConnectorCountChanged;
            DisposeConnector(ref Index);
            DisposeConnector(ref Changed);
            DisposeConnectors(Texts);
            base.Dispose();
        }

        private bool IsEvent
        {
            get { return ConfigType == (byte)TextPortTypes.WriteEvent || ConfigType == (byte)TextPortTypes.ReadWriteEvent; }
        }

        private int Selected
        {
            get { return Index.Value.HasValue && !Index.Value.IsString ? (int)Index.Value.Value - 1 : -1; }
        }

        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector == Current && FreigabeEuI && (ConfigType == (byte)TextPortTypes.Write || ConfigType == (byte)TextPortTypes.ReadWriteEvent)
                    && Selected >= 0 && Selected < Texts.Length && Texts[Selected].Value != Current.Value)
                {
                    Texts[Selected].Value = Current.Value;
                    if (IsEvent)
                        Changed.Value = Changed.Value == (DoubleN)Changed.Max ? Changed.Min : Changed.Max;
                }
                else if (connector == Index || Array.IndexOf(Texts, connector) >= 0)
                {
                    ComputeResult();
                }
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

        public override void ComputeResult()
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI)
                    return;
                DoubleN text = Selected >= 0 && Selected < Texts.Length ? Texts[Selected].Value : (DoubleN)NullReasons.NullOutInvalid;
                if (text != Current.Value)
                {
                    Current.Value = text;
                    if (IsEvent)
                        Changed.Value = Changed.Value == (DoubleN)Changed.Max ? Changed.Min : Changed.Max;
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
                throw new NotSupportedException("TextPortMfc: Version not supported: " + version.ToString());
            base.DeSerialize(serializer, stream);
        }
    }
}
