/*
 * Counts impulses on top of TemperaturePortMfc by adding three connectors: Total, TotStart and
 * Reset. CalcTotal turns each new counter reading into an increase of Total, using TotStart as the
 * previous reading. It handles counter restarts and reset requests signalled through Resetted.
 * SetTypeProperties switches between fast-output mode, which lists Reset and turns the alarm off,
 * and the inherited input behaviour, which removes Reset. A partial ResetValues clears dynamic
 * values but keeps the accumulated totals.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Common;
using System.Net.Sockets;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Ports.Futus
{
    /// <summary>
    /// PortMaster
    /// </summary>
    public class ImpulsPortMfc : TemperaturePortMfc, ITimedGetValue, ISerializeMfc, IModbusPortConfig
    {
        /// <summary>Connector IDs</summary>
        public enum Connectors : byte
        {
            /// <summary>Connector: Current</summary>
            Current = 1,

            /// <summary>Connector: Total</summary>
            Total = 11,

            /// <summary>Connector: TotStart</summary>
            TotStart = 16,

            /// <summary>Connector: Reset</summary>
            Reset = 19
        }

        /// <summary>Input/Output value</summary>
        public PortConnector Total;

        /// <summary>Value of Caudal at Time of last reset</summary>
        public PortConnector TotStart;

        /// <summary>Input/Output value</summary>
        public PortConnector Reset;

        /// <summary>Set when the total shall restart on the next calculation</summary>
        public bool Resetted;

        /// <summary>
        /// Written as the leading byte by Serialize. DeSerialize accepts only 1.
        /// </summary>
        const byte serVersion = 1;

        /// <summary>Contructor for create normal port by ADC-Parent</summary>
        /// <param name="parent">Parent-ADC-Modul</param>
        /// <param name="iMAddress">Portaddress in ADC-Module</param>
        /// <param name="portType">Port Type</param>
        public ImpulsPortMfc(AnyModulMfc parent, ushort iMAddress, PortTypes portType)
            : base(parent, iMAddress, portType)
        {
            // Initialization follows the base constructor, so the inherited Current connector,
            // alarm and connector list are already in place.
            InitImpulsPortMfc();
        }

        /// <summary>Contructor for create normal port by ADC-Parent</summary>
        /// <param name="parent">Parent-ADC-Modul</param>
        /// <param name="iMAddress">Portaddress in ADC-Module</param>
        public ImpulsPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Impuls)
        {
            InitImpulsPortMfc();
        }

        /// <summary>Contructor for create special function port by Function Block</summary>
        /// <param name="fb">Parent Function Block</param>
        /// <param name="iFBAddress">Portaddress in FunctionBlock</param>
        /// <param name="portType">Port Type</param>
        public ImpulsPortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            InitImpulsPortMfc();
        }

        /// <summary>Contructor for create normal port by Function Block</summary>
        /// <param name="fb">Parent Function Block</param>
        /// <param name="iFBAddress">Portaddress in FunctionBlock</param>
        public ImpulsPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Impuls)
        {
            InitImpulsPortMfc();
        }

        private void InitImpulsPortMfc()
        {
            // Total holds a Long from 0 to int.MaxValue and is stored to flash, so the running sum
            // survives a restart.
            Total = new PortConnector(this, (byte)Connectors.Total, false, true, new PortConnectorValues(PortConnectorValueTypes.Long, 0, 0d, int.MaxValue));
            Total.IsOutput = false;
            Total.CanChangeLimits = false;
            Total.Send2Flash = true;

            // TotStart keeps the counter reading from the previous CalcTotal. Each new reading is
            // compared with it.
            TotStart = new PortConnector(this, (byte)Connectors.TotStart, false, true, new PortConnectorValues(PortConnectorValueTypes.Long, 0, 0d, int.MaxValue));
            TotStart.IsOutput = false;
            TotStart.CanChangeLimits = false;
            TotStart.Send2Flash = true;

            //Connector Reset - starts with its min value
            Reset = new PortConnector(this, (byte)Connectors.Reset, false, false, PortConnectorValueTypes.Number);
            Reset.CanChangeLimits = false;

            // Min means "no reset pending". CalcTotal sets this value again after it handles a
            // reset.
            Reset.Value = Reset.Min;

            // Reset is added here, but SetTypeProperties removes it again for any configuration
            // other than FastOutPort.
            ConnectorList.Add(Total);
            ConnectorList.Add(TotStart);
            ConnectorList.Add(Reset);

            DisableInterrupt();
        }

        public override void Dispose()
        {
            // The connectors this class owns are released before the base disposes the inherited
            // ones.
            DisposeConnector(ref Total);
            DisposeConnector(ref TotStart);
            DisposeConnector(ref Reset);

            base.Dispose();
        }

        public override void ResetValues(bool complete)
        {
            // A complete reset is handed to the base unchanged, including Total and TotStart.
            if (complete)
            {
                base.ResetValues(complete);

                return;
            }

            if (Trace)
            {
                MsgMfc.SendMessage(this, SystemMessageId.ResetOutput);
            }

            // A partial reset acts only when FreigabeExt is set. It marks every dynamic connector
            // except Total and TotStart as invalid, so the count keeps its history.
            if (FreigabeExt)
            {
                for (int i = 0; i < this.ConnectorList.Count; i++)
                {
                    PortConnectorEntry pcEntry = ConnectorList.Get(i);

                    if (pcEntry.Connector.IsDynamicValue && pcEntry.Connector.ConID != (byte)Connectors.Total && pcEntry.Connector.ConID != (byte)Connectors.TotStart)
                        pcEntry.Connector.Value = (DoubleN)NullReasons.Invalid;
                }
            }
        }

        protected override void SetTypeProperties()
        {
            //  OutPort
            if (ConfigType == (byte)PortMfcTypes.FastOutPort)
            {
                // In output mode Current can range from 0 to int.MaxValue, and the alarm and
                // Kalibri are turned off.
                Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0d, int.MaxValue, 0, true); //VR1.3.1 v3.1.5
                Total.IsOutput = true;
                _alarmBase.Deactivate();
                DisableKalibri();

                ConnectorList.Add(Reset);
            }
            else
            {
                // In input mode the base decides the remaining type settings, and Reset is removed
                // from the list.
                Total.IsOutput = false;

                base.SetTypeProperties();

                ConnectorList.Remove(Reset);
            }
        }

        /// <summary>Berechnung des Durchflussmenge</summary>
        /// <param name="resultInfo">Result der Berechnung der Frequenz </param>
        /// <param name="frequenz">Current counter value</param>
        /// <returns>Amount added to the total</returns>
        internal double CalcTotal(ResultInfo resultInfo, double frequenz)
        {
            double total;
            double delta = 0;

            // When the previous calculation step cannot continue, this returns 0 and leaves Total
            // and TotStart as they are.
            if (!resultInfo.CanContinue)
                return delta;

            // After a reset, Total starts again at the current counter value. For example, with a
            // counter of 12, both Total and the returned delta are 12.
            if (Resetted)
            {
                Resetted = false;
                total = frequenz;
                delta = frequenz;

                Reset.Value = Reset.Min;

                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, "Total reset - Total: " + total.ToString(), false);
                }
            }
            else
            {
                // A Total without a value is treated as 0 before the new amount is added.
                total = 0;

                if (Total.Value.HasValue)
                {
                    total = Total.Value.Value;
                }

                if (TotStart.Value.HasValue)
                {
                    // A counter below the last reading means the counter has started again. With
                    // TotStart at 900 and a counter of 40, Total grows by 40.
                    if (TotStart.Value.Value > frequenz)  //Over reset, VR1.1
                    {
                        total = total + frequenz;
                        delta = frequenz;

                        if (Trace)
                        {
                            MsgMfc.SendTraceMessage(this, "Counter overrun - Total: " + total.ToString() + " Start: " + TotStart.Value.Value.ToString() + " Counter: " + frequenz.ToString(), false);
                        }
                    }
                    else //normal
                    {
                        // In the normal case only the difference is added. With a Total of 500,
                        // TotStart at 100 and a counter of 130, Total becomes 530 and the delta is
                        // 30.
                        total = total + (frequenz - TotStart.Value.Value);
                        delta = frequenz - TotStart.Value.Value;

                        if (Trace && delta != 0)
                        {
                            MsgMfc.SendTraceMessage(this, "Total: " + total.ToString() + " Start: " + TotStart.Value.Value.ToString() + " Counter: " + frequenz.ToString(), false);
                        }
                    }
                }
                else
                {
                    // With no previous reading, the whole counter value counts as new.
                    total = total + frequenz;
                    delta = frequenz;

                    if (Trace)
                    {
                        MsgMfc.SendTraceMessage(this, "No start value - Total: " + total.ToString() + " Counter: " + frequenz.ToString(), false);
                    }
                }
            }

            // Both values are written on every path that gets this far. TotStart takes the current
            // reading, so the next call only counts what comes after it.
            Total.SetValueFromPin(total, ReadBeforeWrite);
            TotStart.SetValueFromPin(frequenz, ReadBeforeWrite);

            return delta;
        }

        //Serialize
        /// <summary>Serializes Object into Stream</summary>
        /// <param name="serializer">Serializer object</param>
        /// <param name="stream">Object stream</param>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(serVersion);

            base.Serialize(serializer, stream);
        }

        /// <summary>Deserializes Object from Stream</summary>
        /// <param name="serializer">Serializer objet</param>
        /// <param name="stream">Object stream</param>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // When the stream has ended, the -1 from ReadByte becomes 255, which is rejected by
            // the default case.
            byte v = (byte)stream.ReadByte();

            switch (v)
            {
                case 1:

                    base.DeSerialize(serializer, stream);

                    break;

                default:
                    throw new NotSupportedException("Serialize Version Number invalid - Value:" + v.ToString());
            }
        }

    }
}
