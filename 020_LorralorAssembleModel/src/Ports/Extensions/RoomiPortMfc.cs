/*
 * Exposes a room-sensor module as a logic port, reading its measurements from text files and
 * driving its relays and analog output through shell commands. DoInitInternal creates the
 * measured-value, calibration, relay and analog connectors and registers them in ConnectorList.
 * GetPortValue reads each measurement file, scales the number, adds the matching calibration
 * offset, range-checks it and stores either the value or a NullReasons marker, then sets Current
 * to 100 or 0 depending on whether every read succeeded. When the schema changes an input
 * connector, ConnectorValueChanged forwards it to SetPortValue, which starts "sh" with a command
 * for the matching relay or analog output. Public entry points hold the port monitor for their
 * whole body, and serialization puts a one-byte protocol version in front of the base data.
 */
using System;
using System.Linq;
using System.IO;
using System.Diagnostics;

namespace Lorralor.Assemble.Model.Ports.Extensions
{
    using Lorralor.Assemble.Model.Connect;
    using Lorralor.Assemble.Model.Common;
    using Lorralor.Assemble.Model.Serializer;
    using Lorralor.Assemble.Model.Compatibility;
    using Lorralor.Assemble.Model.Communication;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Room-sensor port: measured values come from files, and outputs are written by running shell
    /// commands, all under the port monitor inherited from LogicPortBaseMfc.
    /// </summary>
    public class RoomiPortMfc
        : LogicPortBaseMfc
        , ITimedGetValue
        , Lorralor.Assemble.Model.Serializer.ISerializeMfc
        , IDisposable
    {
        #region public enum Connectors
        /// <summary>
        /// The byte values are the connector ids passed to each PortConnector. The numbering has
        /// gaps, and Current is assigned in DoInitInternal without a field of its own in this
        /// class.
        /// </summary>
        public enum Connectors : byte
        {
            Current = 1,
            Freigabe = 2,

            KalibriRoomTemp = 5,
            KalibriRoomHumidity = 6,
            KalibriSensor1 = 7,
            KalibriSensor2 = 8,

            RoomTemp = 11,
            RoomHumidity = 12,
            CpuTemp = 13,

            Sensor1 = 21,
            Sensor2 = 22,

            Relais1 = 26,
            Relais2 = 27,

            Analog010VOut = 28
        }

        /// <summary>
        /// Measured-value connectors, filled only by GetPortValue from the files named below.
        /// </summary>
        public PortConnector RoomTemp;
        public PortConnector RoomHumidity;
        public PortConnector CpuTemp;

        public PortConnector Sensor1;
        public PortConnector Sensor2;

        /// <summary>
        /// Relay connectors; a change from the schema reaches SetFuncData through SetPortValue.
        /// </summary>
        public PortConnector Relais1;
        public PortConnector Relais2;

        public PortConnector Analog010VOut;

        /// <summary>
        /// Calibration offsets, added to the matching reading in GetFileData when they hold a
        /// value.
        /// </summary>
        public PortConnector KalibriRoomTemp;
        public PortConnector KalibriRoomHumidity;
        public PortConnector KalibriSensor1;
        public PortConnector KalibriSensor2;

        /// <summary>
        /// SetFuncData runs a relay command only if this path exists, and it passes the path to the
        /// command.
        /// </summary>
        const string csharpFilenameRelais1 = @"/var/vmc3/acc/ROOMI_RELAIS1_OUT";
        const string csharpFilenameRelais2 = @"/var/vmc3/acc/ROOMI_RELAIS2_OUT";

        /// <summary>
        /// Script passed to sh by SetScriptData; if the file is missing, the analog output is not
        /// written.
        /// </summary>
        const string csharpFilenameForwardableOUTAnalog010VOut = @"/usr/bin/DALNETIA/export-dac7563dac.sh";

        const string csharpProcessExecutable = @"sh";

        /// <summary>
        /// Each file is expected to contain one number as text, which ConvertMfc.TryParseAnyDouble
        /// parses.
        /// </summary>
        const string csharpFilenameINTCpuTemp = @"/var/vmc3/acc/ROOMI_MODUL_TEMP";
        const string csharpFilenameINTRoomTemp = @"/var/vmc3/acc/ROOMI_TEMPERATUR";
        const string csharpFilenameINTRoomHumidity = @"/var/vmc3/acc/ROOMI_HUMIDITY";
        const string csharpFilenameINTSensor1 = @"/var/vmc3/acc/ROOMI_SENSOR1";
        const string csharpFilenameINTSensor2 = @"/var/vmc3/acc/ROOMI_SENSOR2";

        /// <summary>
        /// Readings are divided by these factors: a raw temperature of 2150 becomes 21.5, while
        /// humidity and the sensors are used unscaled.
        /// </summary>
        double dScaleFactorTemp = 100.0;
        double dScaleFactorRest = 1.0;

        /// <summary>
        /// The protocol version number used for the data streams. Different protocol version
        /// numbers only identify different versions of the protocol, but not the type of the
        /// model. That means, that a model of this version is not automatically able to
        /// serialize it's data for the newest version. This has to be checked.
        /// </summary>
        const byte csharpSerializerProtocolVersionNumber = 1;

        #endregion public enum Connectors

        #region Constructor
        /// <summary>
        /// Uses the fixed port type Roomi; the second constructor lets a caller pass a different
        /// type, and both run the same initialisation.
        /// </summary>
        public RoomiPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Roomi)
        {
            DoInitInternal();
        }

        public RoomiPortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            DoInitInternal();
        }

        void DoInitInternal()
        {
            // The port layout is fixed, so the configuration cannot be changed from outside.
            CanChangeConfig = false;

            // Current reports read success in GetPortValue; it starts at its minimum and is never
            // written to flash.
            Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Switch);
            Current.CanChangeLimits = false;
            Current.Value = Current.Min;
            Current.CanSend2Flash = false;

            // Limits of -50 to 200 are locked; readings outside them become NullReasons.OutOfRange
            // in GetFileData. Humidity uses 0 to 100.
            RoomTemp = new PortConnector(this, (byte)Connectors.RoomTemp, false, true, new PortConnectorValues(PortConnectorValueTypes.Temp, 1, -50, 200));
            RoomTemp.CanChangeLimits = false;
            RoomTemp.CanSend2Flash = false;

            RoomHumidity = new PortConnector(this, (byte)Connectors.RoomHumidity, false, true, new PortConnectorValues(PortConnectorValueTypes.Temp, 1, 0, 100));
            RoomHumidity.CanChangeLimits = false;
            RoomHumidity.CanSend2Flash = false;

            CpuTemp = new PortConnector(this, (byte)Connectors.CpuTemp, false, true, new PortConnectorValues(PortConnectorValueTypes.Temp, 1, -50, 200));
            CpuTemp.CanChangeLimits = false;
            CpuTemp.CanSend2Flash = false;

            Sensor1 = new PortConnector(this, (byte)Connectors.Sensor1, false, true, new PortConnectorValues(PortConnectorValueTypes.Temp, 1, -50, 200));
            Sensor1.CanChangeLimits = false;
            Sensor1.CanSend2Flash = false;

            Sensor2 = new PortConnector(this, (byte)Connectors.Sensor2, false, true, new PortConnectorValues(PortConnectorValueTypes.Temp, 1, -50, 200));
            Sensor2.CanChangeLimits = false;
            Sensor2.CanSend2Flash = false;

            // Calibration connectors accept offsets from -10 to 10 and start at 0, so readings are
            // uncorrected until an offset is set; unlike the readings, they are stored to flash.
            KalibriRoomTemp = new PortConnector(this, (byte)Connectors.KalibriRoomTemp, false, false, new PortConnectorValues(PortConnectorValueTypes.Temp, 1, -10, 10));
            KalibriRoomTemp.Value = 0.0;
            KalibriRoomTemp.Send2Flash = true;
            KalibriRoomTemp.CanChangeLimits = false;

            KalibriRoomHumidity = new PortConnector(this, (byte)Connectors.KalibriRoomHumidity, false, false, new PortConnectorValues(PortConnectorValueTypes.Temp, 1, -10, 10));
            KalibriRoomHumidity.Value = 0.0;
            KalibriRoomHumidity.Send2Flash = true;
            KalibriRoomHumidity.CanChangeLimits = false;

            KalibriSensor1 = new PortConnector(this, (byte)Connectors.KalibriSensor1, false, false, new PortConnectorValues(PortConnectorValueTypes.Temp, 1, -10, 10));
            KalibriSensor1.Value = 0.0;
            KalibriSensor1.Send2Flash = true;
            KalibriSensor1.CanChangeLimits = false;

            KalibriSensor2 = new PortConnector(this, (byte)Connectors.KalibriSensor2, false, false, new PortConnectorValues(PortConnectorValueTypes.Temp, 1, -10, 10));
            KalibriSensor2.Value = 0.0;
            KalibriSensor2.Send2Flash = true;
            KalibriSensor2.CanChangeLimits = false;

            // Relays use a 0 to 100 switch range; SetFuncData only asks whether the value is above
            // zero.
            Relais1 = new PortConnector(this, (byte)Connectors.Relais1, true, true, new PortConnectorValues(PortConnectorValueTypes.Switch, 0, 0, 100));
            Relais2 = new PortConnector(this, (byte)Connectors.Relais2, true, true, new PortConnectorValues(PortConnectorValueTypes.Switch, 0, 0, 100));

            // The 0 to 10 value is multiplied by 10 in SetScriptData before it is handed to the
            // script.
            Analog010VOut = new PortConnector(this, (byte)Connectors.Analog010VOut, true, true, new PortConnectorValues(PortConnectorValueTypes.Temp, 1, 0, 10));

            // Every connector created above is registered here. Dispose releases each of these
            // fields except Current.
            ConnectorList.Add(Current);
            ConnectorList.Add(RoomTemp);
            ConnectorList.Add(RoomHumidity);
            ConnectorList.Add(Sensor1);
            ConnectorList.Add(Sensor2);
            ConnectorList.Add(CpuTemp);
            ConnectorList.Add(Relais1);
            ConnectorList.Add(Relais2);
            ConnectorList.Add(Analog010VOut);
            ConnectorList.Add(KalibriRoomTemp);
            ConnectorList.Add(KalibriRoomHumidity);
            ConnectorList.Add(KalibriSensor1);
            ConnectorList.Add(KalibriSensor2);

            // The outputs start at 0 once they are registered.
            Relais1.Value = 0.0;
            Relais2.Value = 0.0;
            Analog010VOut.Value = 0.0;
        }

        #endregion Constructor

        #region SchemaStarted / SchemaStopping / ResetPort
        /// <summary>
        /// Adds nothing to the base behaviour; the same holds for SchemaStopping and ResetPort.
        /// </summary>
        public override void SchemaStarted()
        {
            base.SchemaStarted();
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
        }

        public override void ResetPort()
        {
            base.ResetPort();
        }

        /// <summary>
        /// Each connector field is passed by ref to DisposeConnector before the base is disposed
        /// last.
        /// </summary>
        public override void Dispose()
        {
            DisposeConnector(ref RoomTemp);
            DisposeConnector(ref RoomHumidity);
            DisposeConnector(ref CpuTemp);

            DisposeConnector(ref Sensor1);
            DisposeConnector(ref Sensor2);

            DisposeConnector(ref Relais1);
            DisposeConnector(ref Relais2);

            DisposeConnector(ref Analog010VOut);

            DisposeConnector(ref KalibriRoomTemp);
            DisposeConnector(ref KalibriRoomHumidity);
            DisposeConnector(ref KalibriSensor1);
            DisposeConnector(ref KalibriSensor2);

            base.Dispose();
        }
        #endregion

        #region OnFreigabeHMIChanged
        /// <summary>
        /// Runs the base handling under the port monitor, so it cannot interleave with GetPortValue
        /// or SetPortValue.
        /// </summary>
        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                base.OnFreigabeChanged();
            }
            finally
            {
                PortMonitorExit();
            }
        }

        #endregion OnFreigabeHMIChanged

        #region ConnectorValueChanged (vom Connector)
        /// <summary>
        /// The base runs first; only input connectors are then written to the module. SetPortValue
        /// takes the port monitor again while it is held here, so PortMonitorEnter must allow
        /// re-entry by the same thread. Exceptions, for example from starting a process, are
        /// reported through SendCVCException and not rethrown.
        /// </summary>
        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                base.ConnectorValueChanged(connector);
                if (connector.IsInput)
                {
                    // wenn der Wert am Connector vom uebergeordneten Schema kommt, dann ins Modul schreiben
                    SetPortValue(connector);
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
        #endregion ConnectorValueChanged

        #region GetPortValue
        /// <returns>true wenn erfolgreich</returns>
        public override bool GetPortValue()
        {
            // Returns false only when FreigabeEIC is off. Otherwise it returns true even when
            // reads fail, and the failure shows up in Current and in the NullReasons values of the
            // affected connectors.
            PortMonitorEnter();
            try
            {
                // Main Freigabe ist aus => nichts tun
                if (!FreigabeEIC)
                {
                    return false;
                }


                bool res = true;


                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314691141));
                }
                // The compound &= always evaluates its right side, so every file is read even
                // after an earlier one has failed. CpuTemp takes the overload without a
                // calibration offset.
                res &= GetFileData(csharpFilenameINTCpuTemp, CpuTemp, dScaleFactorTemp);


                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314691154));
                }
                res &= GetFileData(csharpFilenameINTRoomTemp, RoomTemp, KalibriRoomTemp, dScaleFactorTemp);


                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314691246));
                }
                res &= GetFileData(csharpFilenameINTRoomHumidity, RoomHumidity, KalibriRoomHumidity, dScaleFactorRest);


                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314691206));
                }
                res &= GetFileData(csharpFilenameINTSensor1, Sensor1, KalibriSensor1, dScaleFactorRest);


                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314691219));
                }
                res &= GetFileData(csharpFilenameINTSensor2, Sensor2, KalibriSensor2, dScaleFactorRest);

                // Current is 100 only if all five reads returned true. A value stored as
                // OutOfRange or FUNCTION still counts as a successful read.
                if (res)
                {
                    Current.Value = 100.0;
                }
                else
                {
                    Current.Value = 0.0;
                }

                return true;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// PT1000
        /// R(T) = R(0)*(1+At+B*t^2)
        /// R(0) = 1000 Ohm
        /// A = 0,0039083
        /// B = -5,775*10-7
        /// </summary>
        private double ConvertR2T(double widerstandsmessung)
        {
            // Solves B*t^2 + A*t + (1 - r) = 0 for t, with r being the measurement divided by
            // 1000. For example, 1100 gives r = 1.1, and the plus-sign root is about 25.7.
            double A = 0.0039083;
            double B = -0.0000005775;

            widerstandsmessung = widerstandsmessung / 1000;
            double t1 = -A;
            t1 += Math.Sqrt((A * A) - (4 * B * (1 - widerstandsmessung)));
            t1 = t1 / (2 * B);

            // The plus-sign root is used only when it lies strictly between 0 and 200; otherwise
            // the root with the minus sign is returned unchecked.
            if (t1 > 0 && t1 < 200)
            {
                return t1;
            }
            else
            {
                t1 = -A;
                t1 -= Math.Sqrt((A * A) - (4 * B * (1 - widerstandsmessung)));
                t1 = t1 / (2 * B);
                return t1;
            }
        }


        /// <summary>
        /// Passes a null calibration connector and a zero offset, so only the scale factor applies.
        /// </summary>
        private bool GetFileData(string csharpFilenameINTRoomTemp, PortConnector RoomTemp, double scalefaktor)
        {
            return GetFileData(csharpFilenameINTRoomTemp, RoomTemp, null, scalefaktor, 0.0);
        }

        private bool GetFileData(string csharpFilenameINTRoomTemp, PortConnector RoomTemp, PortConnector KalibriRoomTemp, double scalefaktor)
        {
            return GetFileData(csharpFilenameINTRoomTemp, RoomTemp, KalibriRoomTemp, scalefaktor, 0.0);
        }

        /// <summary>
        /// Inside these overloads the parameters named RoomTemp and KalibriRoomTemp hide the fields
        /// of the same names, so they refer to whatever connectors the caller passed.
        /// </summary>
        private bool GetFileData(string csharpFilenameINTRoomTemp, PortConnector RoomTemp, PortConnector KalibriRoomTemp, double scalefaktor, double offset)
        {
            if (File.Exists(csharpFilenameINTRoomTemp))
            {
                double dTemp;
                string result = File.ReadAllText(csharpFilenameINTRoomTemp);
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314691312) + result + ck.yj(-1314691323) + offset.ToString());
                }
                // Text that cannot be parsed stores NullReasons.Value, and the method returns
                // false.
                if (!ConvertMfc.TryParseAnyDouble(result, out dTemp))
                {
                    RoomTemp.Value = NullReasons.Value;
                }
                else
                {
                    // The calibration offset is applied only when the connector holds a value.
                    // Example: a raw 2150 with scale 100 and calibration 0.5 gives 22.0.
                    if (null != KalibriRoomTemp && KalibriRoomTemp.Value.HasValue)
                    {
                        dTemp = (dTemp / scalefaktor) + KalibriRoomTemp.Value.Value + offset;
                    }
                    else
                    {
                        dTemp = (dTemp / scalefaktor) + offset;
                    }
                    // Values above 3300 are marked FUNCTION before the connector's own Min and Max
                    // are checked.
                    if (dTemp > 3300.0)
                    {
                        RoomTemp.Value = NullReasons.FUNCTION;
                    }
                    else
                    {
                        if (dTemp > RoomTemp.Max || dTemp < RoomTemp.Min)
                        {
                            RoomTemp.Value = NullReasons.OutOfRange;
                        }
                        else
                        {
                            RoomTemp.Value = dTemp;
                        }
                    }
                    // Returns true once the text has parsed, whichever of the three results was
                    // stored.
                    return true;
                }
            }
            else
            {
                // A missing file stores WaitingDataOrUnitIsNotActive and returns false.
                RoomTemp.Value = NullReasons.WaitingDataOrUnitIsNotActive;
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314691282));
                }
            }
            return false;
        }

        /// <summary>
        /// Treats the file content as a resistance, converts it with ConvertR2T and adds the
        /// calibration offset when present. There is no range or limit check; the return rules are
        /// the same as in the scaled overload.
        /// </summary>
        private bool GetFileData(string csharpFilenameINTRoomTemp, PortConnector RoomTemp, PortConnector KalibriRoomTemp)
        {
            if (File.Exists(csharpFilenameINTRoomTemp))
            {
                double dTemp;
                string result = File.ReadAllText(csharpFilenameINTRoomTemp);
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314691312) + result);
                }
                if (!ConvertMfc.TryParseAnyDouble(result, out dTemp))
                {
                    RoomTemp.Value = NullReasons.Value;
                }
                else
                {
                    if (null != KalibriRoomTemp && KalibriRoomTemp.Value.HasValue)
                    {
                        RoomTemp.Value = ConvertR2T(dTemp) + KalibriRoomTemp.Value;
                    }
                    else
                    {
                        RoomTemp.Value = ConvertR2T(dTemp);
                    }

                    return true;
                }
            }
            else
            {
                RoomTemp.Value = NullReasons.WaitingDataOrUnitIsNotActive;
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314691282));
                }
            }
            return false;
        }

        /// <summary>
        /// Maps a parsed number to a switch state: any value above 0 gives 100, and anything else
        /// gives 0. A missing file stores NotAvailable instead of WaitingDataOrUnitIsNotActive.
        /// </summary>
        private bool GetFileData(string csharpFilenameINTRoomTemp, PortConnector KalibriRoomTemp)
        {
            if (File.Exists(csharpFilenameINTRoomTemp))
            {
                double dTemp;
                string result = File.ReadAllText(csharpFilenameINTRoomTemp);
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314691312) + result);
                }
                if (!ConvertMfc.TryParseAnyDouble(result, out dTemp))
                {
                    KalibriRoomTemp.Value = NullReasons.Value;
                }
                else
                {
                    if (dTemp > 0.0)
                    {
                        KalibriRoomTemp.Value = 100.0;
                    }
                    else
                    {
                        KalibriRoomTemp.Value = 0.0;
                    }
                    return true;
                }
            }
            else
            {
                KalibriRoomTemp.Value = NullReasons.NotAvailable;
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314692907));
                }
            }
            return false;
        }

        #endregion GetPortValue

        #region SetPortValue
        /// <summary>
        /// Wenn der Eingang einen Wert bekommt wird er hier ausgewertet.
		/// Ablauf:
		/// - Prüfung ob Master Freigabe vorhanden
        /// 
        /// </summary>
        /// <param name="connector"></param>
        /// <returns>true wenn erfolgreich</returns>
        public bool SetPortValue(PortConnector connector)
        {
            PortMonitorEnter();
            try
            {
                // Returns false while FreigabeErr is false, so no output is written then.
                if (!FreigabeErr)
                {
                    return false;
                }

                // The match is by reference against the fields. Any other connector falls through,
                // and the method still returns true.
                if (connector == Relais1)
                {
                    SetFuncData(csharpFilenameRelais1, Relais1);
                }
                else if (connector == Relais2)
                {
                    SetFuncData(csharpFilenameRelais2, Relais2);
                }
                else if (connector == Analog010VOut)
                {
                    SetScriptData(csharpFilenameForwardableOUTAnalog010VOut, Analog010VOut);
                }

                return true;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Does nothing except trace when the script is missing. When the connector has a value, it
        /// is multiplied by 10 and truncated to an int, so 7.35 becomes 73; a connector without a
        /// value gets a different command.
        /// </summary>
        private void SetScriptData(string csharpFilenameForwardableOUTRelais1, PortConnector Analog010VOut)
        {
            if (File.Exists(csharpFilenameForwardableOUTRelais1))
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314692867) + Analog010VOut.Value.HasValueGT0);
                }
                if (Analog010VOut.Value.HasValue)
                {
                    int val = (int)(Analog010VOut.Value.Value * 10);
                    using (Process process = Process.Start(csharpProcessExecutable, ck.yj(-1314692970) + val.ToString() + ck.yj(-1314692986) + csharpFilenameForwardableOUTRelais1 + ck.yj(-1314742067)))
                    {
                        // WaitForExit blocks until the shell finishes, and the port monitor taken
                        // in SetPortValue stays held for that whole time.
                        process.WaitForExit();
                    }
                }
                else
                {
                    using (Process process = Process.Start(csharpProcessExecutable, ck.yj(-1314692943) + csharpFilenameForwardableOUTRelais1 + ck.yj(-1314742067)))
                    {
                        process.WaitForExit();
                    }
                }
            }
            else
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314692907));
                }
            }
        }

        /// <summary>
        /// Chooses between two command strings by HasValueGT0, passing the relay file path to sh,
        /// and waits for the shell to exit. If the file does not exist, no command runs.
        /// </summary>
        private void SetFuncData(string csharpFilenameRelais1, PortConnector RelaisB)
        {
            if (File.Exists(csharpFilenameRelais1))
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314692867) + RelaisB.Value.HasValueGT0);
                }
                if (RelaisB.Value.HasValueGT0)
                {
                    using (Process process = Process.Start(csharpProcessExecutable, ck.yj(-1314692954) + csharpFilenameRelais1 + ck.yj(-1314742067)))
                    {
                        process.WaitForExit();
                    }
                }
                else
                {
                    using (Process process = Process.Start(csharpProcessExecutable, ck.yj(-1314692943) + csharpFilenameRelais1 + ck.yj(-1314742067)))
                    {
                        process.WaitForExit();
                    }
                }
            }
            else
            {
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(this, ck.yj(-1314692907));
                }
            }
        }

        #endregion SetPortValue

        #region Serialize / DeSerialize
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // The version byte must come before the base data, because DeSerialize reads it first.
            stream.WriteByte(csharpSerializerProtocolVersionNumber);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // ReadByte returns -1 at the end of the stream, which becomes 255 when cast to byte.
            // That value, like any version other than 1, makes the method throw
            // NotSupportedException.
            byte streamVersion = (byte)stream.ReadByte();
            if (streamVersion == 1)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException(ck.yj(-1314693045) + streamVersion.ToString());
            }
        }
        #endregion Serialize / DeSerialize
    }
}
