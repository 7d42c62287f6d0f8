/*
 * Wraps a PID2 controller in a logic port: the connectors built in InitMyComponents hold the
 * gains, compute rate, process and output ranges, a down position and a tolerance band. PID2 reads
 * Current, SollTemp and Ventil through delegate getters and writes Ventil back through
 * setOutValue. SchemaStarted and OnFreigabeChanged copy the connector values into the controller
 * and enable it only when FreigabeEuI is set. SchemaStopping, or FreigabeEuI being cleared,
 * disables it and drives Ventil to DownPos. Later connector changes arrive in
 * ConnectorValueChanged, which updates single controller settings or, for a new Current value,
 * applies the Toleranz band; both change handlers run between PortMonitorEnter and
 * PortMonitorExit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;

namespace Lorralor.Assemble.Model.Ports.Logic {
    public class PIDPortMfc : LogicPortBaseMfc, ISerializeMfc, IDisposable {
        /// <summary>
        /// The byte values are the connector IDs handed to each PortConnector, so changing one
        /// changes how that connector is identified.
        /// </summary>
        public enum Connectors : byte {
            Current = 1,
            Freigabe = 2,
            ParaP = 11,
            ParaI = 12,
            ParaD = 13,
            SollTemp = 14,
            Ventil = 15,
            DownPos = 17,
            Toleranz = 18,

            Frequence = 22,

            ProcessValueMin = 23,
            ProcessValueMax = 24,
            OutputMin = 25,
            OutputMax = 26,
            StartAtDownPosition = 27
        }

        public PortConnector ParaP;
        public PortConnector ParaI;
        public PortConnector ParaD;
        public PortConnector DownPos;
        public PortConnector SollTemp;
        public PortConnector Ventil;
        public PortConnector Toleranz;

        public PortConnector Frequence;
        public PortConnector ProcessValueMin;
        public PortConnector ProcessValueMax;
        public PortConnector OutputMin;
        public PortConnector OutputMax;
        public PortConnector StartAtDownPosition;

        string eventSource;

        /// <summary>
        /// Created at the end of InitMyComponents and set to null in Dispose, so no member that
        /// touches it may run after Dispose.
        /// </summary>
        PID2 PIDRegler;

        /// <summary>
        /// Written as the first byte by Serialize; DeSerialize accepts only this value.
        /// </summary>
        byte mySerializeVersion = 1;

        public PIDPortMfc(FunctionBlockMfc fb, ushort iFBAddress) :
            base(fb, iFBAddress, PortTypes.PID) {

            InitMyComponents();
        }

        private void InitMyComponents() {
            // Boolean connector on a 0..100 scale with default 100; enablePIDRegler treats only
            // exactly 100 as true.
            StartAtDownPosition = new PortConnector(this, (byte)Connectors.StartAtDownPosition, false, false,
                                                        new PortConnectorValues(PortConnectorValueTypes.Boolean, 0, 0, 100));
            StartAtDownPosition.Value = 100;
            StartAtDownPosition.Send2Flash = true;
            StartAtDownPosition.CanChangeLimits = false;

            // The defaults P 1, I 0.05, D 0 and Frequence 0.5 are the same values enablePIDRegler
            // falls back to when a connector is empty; limits are fixed because CanChangeLimits is
            // false.
            ParaP = new PortConnector(this, (byte)Connectors.ParaP, false, false,
                                                        new PortConnectorValues(PortConnectorValueTypes.Number, 3, -999, 999));
            ParaP.Value = 1;
            ParaP.Send2Flash = true;
            ParaP.CanChangeLimits = false;
            ParaP.IsImportantForLogic = true;

            ParaI = new PortConnector(this, (byte)Connectors.ParaI, false, false,
                                                        new PortConnectorValues(PortConnectorValueTypes.Number, 3, -999, 999));

            ParaI.Value = 0.05;
            ParaI.Send2Flash = true;
            ParaI.CanChangeLimits = false;
            ParaI.IsImportantForLogic = true;


            ParaD = new PortConnector(this, (byte)Connectors.ParaD, false, false,
                                                        new PortConnectorValues(PortConnectorValueTypes.Number, 3, -999, 999));


            ParaD.Value = 0;
            ParaD.Send2Flash = true;
            ParaD.CanChangeLimits = false;
            ParaD.IsImportantForLogic = true;

            // Lower limit 0.01 keeps the configured compute rate above zero; two decimals.
            Frequence = new PortConnector(this, (byte)Connectors.Frequence, false, false,
                                                        new PortConnectorValues(PortConnectorValueTypes.Number, 2, 0.01, 1000));

            Frequence.Value = 0.5;
            Frequence.Send2Flash = true;
            Frequence.CanChangeLimits = false;
            Frequence.IsImportantForLogic = true;

            DownPos = new PortConnector(this, (byte)PIDPortMfc.Connectors.DownPos, false, false,
                                        new PortConnectorValues(PortConnectorValueTypes.Number, 3, -100, 100));

            DownPos.Value = 0;
            DownPos.Send2Flash = true;
            DownPos.CanChangeLimits = false;
            DownPos.IsImportantForLogic = true;

            // Current is assigned here although the field is not declared in this class; its range
            // -50..200 with one decimal supplies the defaults of ProcessValueMin and
            // ProcessValueMax below, so it must be created before them.
            Current = new PortConnector(this, (byte)PIDPortMfc.Connectors.Current, true, false,
                new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50, 200)) {
                AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number },
                CanChangeLimits = true,
                SignalUnchangedValues = true,
                AllowManySinkConnections = false,
                SinkConnectionListRequired = true,
                IsImportantForLogic = true,
            };

            CanChangeConfig = false;

            SollTemp = new PortConnector(this, (byte)PIDPortMfc.Connectors.SollTemp, true, false,
                                                    new PortConnectorValues(PortConnectorValueTypes.Number, 1, -50, 200));
            SollTemp.CanChangeLimits = true;
            SollTemp.IsImportantForLogic = true;

            Toleranz = new PortConnector(this, (byte)PIDPortMfc.Connectors.Toleranz, false, false,
                                                    new PortConnectorValues(PortConnectorValueTypes.Number, 1, 0, Numbers.IntMax));
            Toleranz.CanChangeLimits = true;
            Toleranz.Value = 0;
            Toleranz.Send2Flash = true;

            // Ventil is the output that setOutValue writes; range -100..100 with no decimals, and
            // its Min and Max become the defaults of OutputMin and OutputMax, so it must exist
            // before those two.
            Ventil = new PortConnector(this, (byte)PIDPortMfc.Connectors.Ventil, false, true,
                                                 new PortConnectorValues(PortConnectorValueTypes.Number, 0, -100, 100));
            Ventil.CanChangeLimits = false;
            Ventil.SendImmediately = true;

            ProcessValueMin = new PortConnector(this, (byte)PIDPortMfc.Connectors.ProcessValueMin, false, false,
                                                                      new PortConnectorValues(PortConnectorValueTypes.Number, 1, Numbers.IntMin, Numbers.IntMax));

            // Takes Current.Min, so the default is -50.
            ProcessValueMin.Value = Current.Min;
            ProcessValueMin.Send2Flash = true;
            ProcessValueMin.CanChangeLimits = false;
            ProcessValueMin.IsImportantForLogic = true;

            ProcessValueMax = new PortConnector(this, (byte)PIDPortMfc.Connectors.ProcessValueMax, false, false,
                                                                     new PortConnectorValues(PortConnectorValueTypes.Number, 1, Numbers.IntMin, Numbers.IntMax));

            // Takes Current.Max, so the default is 200.
            ProcessValueMax.Value = Current.Max;
            ProcessValueMax.Send2Flash = true;
            ProcessValueMax.CanChangeLimits = false;
            ProcessValueMin.IsImportantForLogic = true;

            ProcessValueMin = new PortConnector(this, (byte)PIDPortMfc.Connectors.ProcessValueMin, false, false,
                                                                      new PortConnectorValues(PortConnectorValueTypes.Number, 1, Numbers.IntMin, Numbers.IntMax));

            ProcessValueMin.Value = Current.Min;
            ProcessValueMin.Send2Flash = true;
            ProcessValueMin.CanChangeLimits = false;
            ProcessValueMin.IsImportantForLogic = true;


            OutputMin = new PortConnector(this, (byte)PIDPortMfc.Connectors.OutputMin, false, false,
                                         new PortConnectorValues(PortConnectorValueTypes.Number, 1, -100, 100));
            // Takes Ventil.Min, so the default is -100; OutputMax likewise gets 100.
            OutputMin.Value = Ventil.Min;
            OutputMin.Send2Flash = true;
            OutputMin.CanChangeLimits = false;
            OutputMin.IsImportantForLogic = true;

            OutputMax = new PortConnector(this, (byte)PIDPortMfc.Connectors.OutputMax, false, false,
                                                                 new PortConnectorValues(PortConnectorValueTypes.Number, 1, -100, 100));
            OutputMax.Value = Ventil.Max;
            OutputMax.Send2Flash = true;
            OutputMax.CanChangeLimits = false;
            OutputMax.IsImportantForLogic = true;

            // Current is taken out and appended last, so the list order follows the Add calls
            // below and ends with Ventil, then Current.
            ConnectorList.Remove(Current);

            ConnectorList.Add(Frequence);
            ConnectorList.Add(ParaP);
            ConnectorList.Add(ParaI);
            ConnectorList.Add(ParaD);

            ConnectorList.Add(ProcessValueMin);
            ConnectorList.Add(ProcessValueMax);
            ConnectorList.Add(OutputMin);
            ConnectorList.Add(OutputMax);
            ConnectorList.Add(DownPos);
            ConnectorList.Add(StartAtDownPosition);

            ConnectorList.Add(SollTemp);
            ConnectorList.Add(Toleranz);

            ConnectorList.Add(Ventil);
            ConnectorList.Add(Current);

            eventSource = "PIDPortMfc " + FBAddress.ToString();

            // Built from the defaults just assigned: P 1, I 0.05, D 0, process range 200 and -50,
            // output range 100 and -100, passed as maximum before minimum; each Value.Value read
            // relies on those assignments having given a value.
            PIDRegler = new PID2(ParaP.Value.Value, ParaI.Value.Value, ParaD.Value.Value, ProcessValueMax.Value.Value, ProcessValueMin.Value.Value, OutputMax.Value.Value, OutputMin.Value.Value,
                             new GetDouble(getPIDValue), new GetDouble(getSollTempValue), new GetDouble(getOutValue), new SetDouble(setOutValue));

            PIDRegler.ComputeHz = Frequence.Value.Value;
        }

        /// <summary>
        /// The only path by which the controller writes its output into Ventil.
        /// </summary>
        private void setOutValue(double b) {
            Ventil.Value = b;
        }

        /// <summary>
        /// A missing Current reading is handed to the controller as NaN rather than 0.
        /// </summary>
        private double getPIDValue() {
            if (Current.Value.HasValue) {
                return Current.Value.Value;
            }
            return double.NaN;
        }

        private double getSollTempValue() {
            if (SollTemp.Value.HasValue) {
                return SollTemp.Value.Value;
            }
            return double.NaN;
        }

        /// <summary>
        /// Falls back to DownPos while Ventil is still empty, e.g. Ventil empty and DownPos 0
        /// yields 0; NaN only when both are empty.
        /// </summary>
        private double getOutValue() {
            if (Ventil.Value.HasValue) {
                return Ventil.Value.Value;
            }

            if (DownPos.Value.HasValue) {
                return DownPos.Value.Value;
            }
            return double.NaN;
        }
        #region ------------ IPortsMfc ---------------
        /// <summary>
        /// Base start handling runs first, then the controller is configured and possibly enabled.
        /// </summary>
        public override void SchemaStarted() {
            base.SchemaStarted();
            enablePIDRegler();
        }

        /// <summary>
        /// After base handling, the controller is disabled and Ventil is set to DownPos.
        /// </summary>
        public override void SchemaStopping() {
            base.SchemaStopping();
            disablePIDRegler();
        }

        /// <summary>
        /// Copies every setting from its connector into the controller; an empty connector falls
        /// back to the constructor defaults or to Ventil's and Current's limits, so a start always
        /// works with a full set of values.
        /// </summary>
        private void enablePIDRegler() {
            if (ParaP.Value.HasValue) {
                PIDRegler.PGain = ParaP.Value.Value;
            } else {
                PIDRegler.PGain = 1;
            }

            if (ParaI.Value.HasValue) {
                PIDRegler.IGain = ParaI.Value.Value;
            } else {
                PIDRegler.IGain = 0.05;
            }

            if (ParaD.Value.HasValue) {
                PIDRegler.DGain = ParaD.Value.Value;
            } else {
                PIDRegler.DGain = 0;
            }

            if (Frequence.Value.HasValue) {
                PIDRegler.ComputeHz = Frequence.Value.Value;
            } else {
                PIDRegler.ComputeHz = 0.5;
            }

            if (OutputMin.Value.HasValue) {
                PIDRegler.OutMin = OutputMin.Value.Value;
            } else {
                PIDRegler.OutMin = Ventil.Min;
            }

            if (OutputMax.Value.HasValue) {
                PIDRegler.OutMax = OutputMax.Value.Value;
            } else {
                PIDRegler.OutMax = Ventil.Max;
            }

            if (ProcessValueMin.Value.HasValue) {
                PIDRegler.PVMin = ProcessValueMin.Value.Value;
            } else {
                PIDRegler.PVMin = Current.Min;
            }

            if (ProcessValueMax.Value.HasValue) {
                PIDRegler.PVMax = ProcessValueMax.Value.Value;
            } else {
                PIDRegler.PVMax = Current.Max;
            }

            PIDRegler.Trace = this.Trace;

            // An empty connector leaves the controller's flag unchanged; any value other than 100,
            // such as 0 or 50, sets it false.
            if (StartAtDownPosition.Value.HasValue) {
                PIDRegler.StartAtDownPosition = StartAtDownPosition.Value.Value == 100 ? true : false;
            }

            // Configuration is always copied, but the controller is enabled only while FreigabeEuI
            // is set.
            if (FreigabeEuI) {
                PIDRegler.Enable();
            }
        }

        /// <summary>
        /// Disables first, so DownPos is the last value this call writes into Ventil.
        /// </summary>
        private void disablePIDRegler() {
            PIDRegler.Disable();
            setDownPos();
        }

        /// <summary>
        /// An empty DownPos leaves Ventil at whatever value it held.
        /// </summary>
        private void setDownPos() {
            if (DownPos.Value.HasValue) {
                Ventil.Value = DownPos.Value;

                if (Trace) {
                    MsgMfc.SendTraceMessage(this, "Down position:" + DownPos.Value.ToString() + " set");
                }
            }
        }

        /// <summary>
        /// Disposes the connectors, then disables and drops the controller before base disposal.
        /// </summary>
        public override void Dispose() {
            DisposeConnector(ref ParaP);
            DisposeConnector(ref ParaI);
            DisposeConnector(ref ParaD);
            DisposeConnector(ref DownPos);
            DisposeConnector(ref SollTemp);
            DisposeConnector(ref Ventil);
            DisposeConnector(ref Frequence);
            DisposeConnector(ref ProcessValueMax);
            DisposeConnector(ref ProcessValueMin);
            DisposeConnector(ref OutputMax);
            DisposeConnector(ref OutputMin);
            PIDRegler.Disable();
            PIDRegler = null;
            base.Dispose();
        }
        /// <summary>
        /// The controller's internal state is reset together with the base values.
        /// </summary>
        public override void ResetValues(bool complete) {
            base.ResetValues(complete);
            PIDRegler.Reset();
        }

        public override void ConnectorValueChanged(PortConnector connector) {
            PortMonitorEnter();
            try {
                base.ConnectorValueChanged(connector);
                // Reacts only while FreigabeEuI is set. With Toleranz above 0 and both Current and
                // SollTemp present, a reading inside SollTemp ± Toleranz disables the controller:
                // with SollTemp 60 and Toleranz 2, Current 61.5 disables it, while Current 63
                // falls through to the re-enable step.
                if (connector == Current) {
                    if (FreigabeEuI) {
                        if (Toleranz.Value.HasValueGT0) {
                            if (Current.Value.HasValue) {
                                if (SollTemp.Value.HasValue) {
                                    if (SollTemp.Value.Value + Toleranz.Value.Value >= Current.Value.Value) {
                                        if ((SollTemp.Value.Value - Toleranz.Value.Value <= Current.Value.Value)) {
                                            PIDRegler.Disable();
                                            return;
                                        }
                                    }

                                    // Outside the band, a controller already reporting PIDOK is
                                    // left alone; otherwise it is enabled only while the schema is
                                    // running.
                                    if (PIDRegler.PIDOK) return;
                                    if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.IsRunning) {
                                        PIDRegler.Enable();
                                    }
                                    return;
                                }
                            }
                        }

                        // Reached when Toleranz is empty or not above 0, or when Current or
                        // SollTemp is missing; the same re-enable rule applies without any band.
                        if (PIDRegler.PIDOK) return;
                        if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.IsRunning) {
                            PIDRegler.Enable();
                        }
                    }
                } else if (connector == ParaP) {
                    // Each parameter connector forwards a non-empty value to the matching
                    // controller setting; an empty value keeps the previous setting.
                    if (ParaP.Value.HasValue) {
                        PIDRegler.PGain = ParaP.Value.Value;
                    }
                } else if (connector == ParaI) {
                    if (ParaI.Value.HasValue) {
                        PIDRegler.IGain = ParaI.Value.Value;
                    }
                } else if (connector == ParaD) {
                    if (ParaD.Value.HasValue) {
                        PIDRegler.DGain = ParaD.Value.Value;
                    }
                } else if (connector == Frequence) {
                    if (Frequence.Value.HasValue) {
                        PIDRegler.ComputeHz = Frequence.Value.Value;
                    }
                } else if (connector == OutputMin) {
                    if (OutputMin.Value.HasValue) {
                        PIDRegler.OutMin = OutputMin.Value.Value;
                    }
                } else if (connector == OutputMax) {
                    if (OutputMax.Value.HasValue) {
                        PIDRegler.OutMax = OutputMax.Value.Value;
                    }
                } else if (connector == ProcessValueMin) {
                    if (ProcessValueMin.Value.HasValue) {
                        PIDRegler.PVMin = ProcessValueMin.Value.Value;
                    }
                } else if (connector == ProcessValueMax) {
                    if (ProcessValueMax.Value.HasValue) {
                        PIDRegler.PVMax = ProcessValueMax.Value.Value;
                    }
                }
            } catch(System.Exception smex) {
                // Any exception is reported through MsgMfc against the connector instead of
                // propagating, and the finally block still releases the monitor.
                MsgMfc.SendCVCException(connector, smex);
            } finally {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Trace is copied on both paths. Enabling also needs a running schema, while clearing
        /// FreigabeEuI always disables the controller and writes DownPos into Ventil.
        /// </summary>
        public override void OnFreigabeChanged() {
            PortMonitorEnter();
            try {
                if (FreigabeEuI) {
                    PIDRegler.Trace = this.Trace;
                    if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.IsRunning) {
                        enablePIDRegler();
                    }
                } else {
                    PIDRegler.Trace = this.Trace;
                    disablePIDRegler();
                }
            } finally {
                PortMonitorExit();
            }
        }
        #endregion

        #region -------------- ISerialize -------------
        /// <summary>
        /// The version byte precedes the base data; DeSerialize reads in the same order.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream) {
            stream.WriteByte(mySerializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream) {
            // At end of stream ReadByte returns -1, which the cast turns into 255, so it reaches
            // the exception.
            byte version = (byte)stream.ReadByte();
            if (version == 1) {
                base.DeSerialize(serializer, stream);
            } else {
                throw new NotSupportedException("Version of PIDPortMfcTois is wrong. Version found = " + version.ToString());
            }
        }
        #endregion
    }
}
