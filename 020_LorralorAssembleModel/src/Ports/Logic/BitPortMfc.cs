/*
 * Either splits a number into individual on/off bits or combines bits into a number, depending on
 * ConfigType, where 0 means split. Slot i pairs a BitNumbers parameter (a bit position from 0 to
 * 63) with a BitValues boolean connector that uses 100 for on and 0 for off. Changing
 * ConnectorCount rebuilds both arrays through ManageMultiPortConnector. A config change flips the
 * connector directions only when nothing is connected. Value changes and enabling go to SplitBits
 * or CombineBits under the port monitor.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Communication;
using PC = Lorralor.Assemble.Model.Connect.PortConnector;
using PE = Lorralor.Assemble.Model.Connect.PortConnectorEntry;
using PCV = Lorralor.Assemble.Model.Connect.PortConnectorValues;

namespace Lorralor.Assemble.Model.Ports.Logic
{
    public class BitPortMfc : LogicPortBaseMfc, ISerializeMfc, IDisposable
    {
        public enum Connectors : byte
        {
            Current = 1,
            Freigabe = 2,
            /// <summary>
            /// For example, slot 3 uses ConID 35 for its bit number and 51 for its bit value.
            /// </summary>
            BitNumbers = 32,    // von 32 bis 39
            BitValues = 48      // von 48 bis 55
        }

        /// <summary>
        /// Last ConfigType that was accepted. OnConfigChanged restores it when connections block a
        /// change.
        /// </summary>
        private byte previousConfigType;
        public PC[] BitNumbers = new PC[0];
        public PC[] BitValues = new PC[0];
        /// <summary>
        /// When true, Current is an input and the bit values are outputs, and SplitBits is the
        /// active direction.
        /// </summary>
        private bool isInput = true;
        private byte serializeVersion = (byte)1;

        public BitPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Bit)
        {
            Initialize();
        }

        private void Initialize()
        {
            ConfigChanged += new RssEventHandler(OnConfigChanged);

            // In split mode Current is an input and in combine mode an output. It takes one
            // decimal place in the range -50 to 200, and its limits may be changed.
            Current = new PC(this, (byte)Connectors.Current, isInput, !isInput, new PCV(PortConnectorValueTypes.Number | PortConnectorValueTypes.Decimal, 1, -50, 200));
            Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
            Current.CanChangeLimits = true;
            Current.SignalUnchangedValues = false;
            Current.IsImportantForLogic = true;
            CanChangeConfig = false;

            ConnectorList.Add(Current);

            // Subscribes before ConnectorCount is assigned, so the handler builds the eight
            // initial slots.
            ConnectorCountChanged += new RssEventHandler(OnConnectorCountChanged);
            ConnectorCount = 8;
        }

        private void OnConfigChanged(object unused)
        {
            // Only a real change of ConfigType is processed. If Current or any bit slot is
            // connected, the change is undone.
            if (previousConfigType != ConfigType)
            {
                bool anyConnected = Current.IsConnected;
                if (!anyConnected)
                {
                    for (int i = 0; i < BitValues.Length; i++)
                    {
                        if (BitValues[i] != null && BitValues[i].IsConnected)
                        {
                            anyConnected = true;
                            break;
                        }
                        if (BitNumbers[i] != null && BitNumbers[i].IsConnected)
                        {
                            anyConnected = true;
                            break;
                        }
                    }
                }

                if (anyConnected)
                {
                    ConfigType = previousConfigType;   // Rücksetzen, wenn es Verbindungen gibt.
                }
                else
                {
                    previousConfigType = ConfigType;

                    // Outside loading, the count is dropped to 0 before the flip and set to 1
                    // afterwards, so a config change leaves exactly one slot.
                    if (!FunctionBlock.Schema.IsLoading)
                    {
                        // Auf 0 setzen, um allle Verbindungen wie beim Input löschen zu können.
                        ConnectorCount = 0;
                    }

                    PE tempEntry = null;

                    // While loading, the FB input/output flags of Current's list entry are saved
                    // and copied onto the re-added entry, so the loaded settings survive the
                    // remove and add.
                    if (FunctionBlock.Schema.IsLoading)
                    {
                        tempEntry = ConnectorList.FindConnectorEntryByConID(Current.ConID);
                    }

                    ConnectorList.Remove(Current);

                    isInput = ConfigType == 0;
                    Current.IsInput = isInput;
                    Current.IsOutput = !isInput;

                    // Bit values always take the opposite direction of Current.
                    for (int i = 0; i < BitValues.Length; i++)
                    {
                        BitValues[i].IsInput = Current.IsOutput;
                        BitValues[i].IsOutput = Current.IsInput;
                    }

                    ConnectorList.Add(Current);

                    if (!FunctionBlock.Schema.IsLoading)
                    {
                        ConnectorCount = 1;
                    }
                    else
                    {
                        if (tempEntry != null)
                        {
                            PE entry2 = ConnectorList.FindConnectorEntryByConID(Current.ConID);

                            entry2.IsFBInput = tempEntry.IsFBInput;
                            entry2.IsFBOutput = tempEntry.IsFBOutput;
                        }
                    }
                }
            }
        }

        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                // Enabling recomputes in the active direction. Disabling hides the outputs, which
                // are the bit values in split mode and Current in combine mode.
                if (FreigabeEuI)
                {
                    if (isInput)
                    {
                        SplitBits(null);
                    }
                    else
                    {
                        CombineBits(null);
                    }
                }
                else
                {
                    if (isInput)
                    {
                        for (int i = 0; i < BitNumbers.Length; i++)
                        {
                            BitValues[i].Value = (DoubleN)NullReasons.Hide;
                        }
                    }
                    else
                    {
                        Current.Value = (DoubleN)NullReasons.Hide;
                    }
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public override void Dispose()
        {
            ConfigChanged -= new RssEventHandler(OnConfigChanged);
            ConnectorCountChanged -= new RssEventHandler(OnConnectorCountChanged);

            DisposeConnectors(BitNumbers);
            DisposeConnectors(BitValues);

            base.Dispose();
        }

        /// <summary>
        /// Resizes BitNumbers and BitValues together, so slot i always pairs a number with its
        /// value.
        /// </summary>
        private void OnConnectorCountChanged(object unused)
        {
            ManageMultiPortConnector(ref BitNumbers, ref BitValues, new CreateMultiPortConnector(CreateBitNumberConnector), new CreateMultiPortConnector(CreateBitValueConnector));
        }

        private PC CreateBitNumberConnector(int index)
        {
            // The 0 to 63 range matches the bit positions of the long used in SplitBits and
            // CombineBits.
            PC result = new PC(this, (byte)((byte)Connectors.BitNumbers + index), false, false, new PCV(PortConnectorValueTypes.Decimal | PortConnectorValueTypes.Number, 0, 0, 63));
            result.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number };
            result.Send2Flash = true;
            result.IsParameter = true;
            result.IsImportantForLogic = true;

            return result;
        }

        private PC CreateBitValueConnector(int index)
        {
            // Value 0=off 100=on
            return new PC(this, (byte)((byte)Connectors.BitValues + index), !isInput, isInput, PortConnectorValueTypes.Boolean);
        }

        public override void ConnectorValueChanged(PC connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);

                // In split mode, only a change of Current recomputes. In combine mode, a change of
                // any bit number or bit value recomputes.
                if (connector == Current)
                {
                    if (isInput)
                    {
                        SplitBits(connector);
                    }
                }
                else
                {
                    if (!isInput)
                    {
                        CombineBits(connector);
                    }
                }
            }
            catch (Exception e)
            {
                MsgMfc.SendCVCException(connector, e);
            }
            finally
            {
                PortMonitorExit();
            }
        }

        private void SplitBits(PC connector)
        {
            PortMonitorEnter();
            try
            {
                if (!FreigabeEuI)
                {
                    return;
                }

                if (Current.Value.HasValue)
                {
                    // The double is truncated to a long, so a value of 10.7 is split as 10. Slots
                    // without a bit number keep their previous value.
                    long value = (long)Current.Value.Value;

                    for (int i = 0; i < BitNumbers.Length; i++)
                    {
                        if (BitNumbers[i].Value.HasValue)
                        {
                            BitValues[i].Value = Bits.GetBool(value, (int)BitNumbers[i].Value.Value) ? 100d : 0d;
                        }
                    }
                }
                else
                {
                    // An empty Current marks every bit value as Error.
                    for (int i = 0; i < BitNumbers.Length; i++)
                    {
                        BitValues[i].Value = NullReasons.Error;
                    }
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }

        private void CombineBits(PC connector)
        {
            PortMonitorEnter();
            try
            {
                // Starts from 0, so bits whose slots have no value or no number stay clear. This
                // method does not check the enable state.
                long value = 0;

                for (int i = 0; i < BitNumbers.Length; i++)
                {
                    PC bitValue = BitValues[i];
                    PC bitNumber = BitNumbers[i];

                    if (bitValue.Value.HasValue && bitNumber.Value.HasValue)
                    {
                        // A bit counts as on only when its value equals the connector's Max (100).
                        // If two slots name the same bit, the later slot decides.
                        value = Bits.SetBit(value, (int)bitNumber.Value.Value, bitValue.Value == bitValue.Max);
                    }
                }

                Current.Value = (double)value;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // The version byte must precede the base data, matching the read order in DeSerialize.
            stream.WriteByte(serializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // At the end of the stream, ReadByte's -1 becomes 255 and is rejected by the default
            // case.
            byte version = (byte)stream.ReadByte();
            switch (version)
            {
                case 1:
                    base.DeSerialize(serializer, stream);
                    break;
                default:
                    throw new NotSupportedException(ck.yj(-1314876518) + version.ToString());
            }
        }
    }
}
