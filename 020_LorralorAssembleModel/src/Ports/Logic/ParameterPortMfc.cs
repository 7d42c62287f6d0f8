/*
 * Exposes one Current connector, Number or Boolean, and, when the schema's VersionNumber is 28 or
 * higher or the serialize compatibility is above 12, MinValue and MaxValue connectors that
 * restrict Current. A change to either limit connector goes through ConnectorValueChanged to
 * checkIfLimitValuesHaveChanged, which resets Current's limits and clamps its value.
 * FreigabeIntern is taken out of the connector list in the constructor and added back in Dispose,
 * and Freigabe changes are ignored.
 */
using System;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Logic;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Communication;

namespace Lorralor.Assemble.Model.Ports.Logic {
    public class ParameterPortMfc : LogicPortBaseMfc, ISerializeMfc, IDisposable {
        /// <summary>
        /// These stay null until addMinMaxConnectors runs; ConnectorValueChanged compares against
        /// them only by reference, so null is tolerated there.
        /// </summary>
        PortConnector MinValue;
        PortConnector MaxValue;

        byte mySerializeVersion = 1;

        public ParameterPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Parameter) {

            // Connector ID 1; AlternateValueTypes lets Current switch between Number and Boolean.
            Current = new PortConnector(this, 1, true, true, PortConnectorValueTypes.Number);
            Current.Send2Flash = true;
            Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };


            ConnectorList.Remove(FreigabeIntern);

            ConnectorList.Add(Current);
            // Older schemas, or a port without a schema, get only Current.
            if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 28) {
                addMinMaxConnectors();
                ConnectorList.Add(MinValue);
                ConnectorList.Add(MaxValue);
            }
        }

        /// <summary>
        /// Creates each connector only if it is still null, so repeated calls never duplicate them;
        /// IDs 11 and 12 are the ones SetSerializeCompatiblity looks up.
        /// </summary>
        private void addMinMaxConnectors() {
            if (MinValue == null) {
                MinValue = new PortConnector(this, 11, false, false,
                                              new PortConnectorValues(PortConnectorValueTypes.Number, 3, Numbers.IntMin, Numbers.IntMax));
                MinValue.CanChangeLimits = true;
            }

            if (MaxValue == null) {
                MaxValue = new PortConnector(this, 12, false, false,
                                              new PortConnectorValues(PortConnectorValueTypes.Number, 3, Numbers.IntMin, Numbers.IntMax));
                MaxValue.CanChangeLimits = true;
            }
        }


        public override void Dispose() {
            ConnectorList.Add(FreigabeIntern);
            DisposeConnector(ref MinValue);
            DisposeConnector(ref MaxValue);
            base.Dispose();
        }

        public override void ConnectorValueChanged(PortConnector connector) {
            PortMonitorEnter();
            try {
                base.ConnectorValueChanged(connector);
                if (Trace) {
                    MsgMfc.SendTraceMessage(this, "Min:" + connector.Value.ToString());
                }
                if (connector == MinValue || connector == MaxValue) {
                    checkIfLimitValuesHaveChanged(connector);
                }
            } catch (System.Exception smex) {
                MsgMfc.SendCVCException(connector, smex);
            } finally {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// For a Boolean Current the limits return to 0..100. Otherwise each empty limit connector
        /// keeps Current's existing bound, the new limits are applied, and the value is clamped:
        /// with MinValue 0, MaxValue 50 and Current 80, the limits become 0..50 and the value 50.
        /// </summary>
        private void checkIfLimitValuesHaveChanged(object mes) {
            if (Current.ValueType == PortConnectorValueTypes.Boolean) {
                Current.SetValueTypeOrLimits(PortConnectorValueTypes.Boolean, 0, 100, 0, true);
            } else {

                var minVal = Current.Min;
                var maxVal = Current.Max;
                if (MaxValue.Value.HasValue) {
                    maxVal = MaxValue.Value.Value;
                }

                if (MinValue.Value.HasValue) {
                    minVal = MinValue.Value.Value;
                }
                Current.SetValueTypeOrLimits(PortConnectorValueTypes.Number, minVal, maxVal, Current.DecimalPlaces, true);
                bool valueLimited = false;

                if (Current.Value.HasValue) {
                    if (MaxValue.Value.HasValue) {
                        if (Current.Value.Value > MaxValue.Value.Value) {
                            Current.Value = MaxValue.Value;
                            valueLimited = true;
                        }
                    }

                    if (MinValue.Value.HasValue) {
                        if (Current.Value.Value < MinValue.Value.Value) {
                            Current.Value = MinValue.Value;
                            valueLimited = true;
                        }
                    }
                }

                // When no clamp wrote a new value, Current's LastModifiedTicks is still set to the
                // current UTC time.
                if (!valueLimited) {
                    Current.LastModifiedTicks = DateTime.UtcNow.Ticks;
                }
            }
        }

        /// <summary>
        /// Left empty, so Freigabe changes have no effect on this port.
        /// </summary>
        public override void OnFreigabeChanged() {
        }

        /// <summary>
        /// Compatibility 12 or lower removes the limit connectors; above that they are created if
        /// needed and added only when their ID is not yet in the list, which avoids duplicates.
        /// </summary>
        public override void SetSerializeCompatiblity(SerializeVersion version) {
            base.SetSerializeCompatiblity(version);
            if ((int)version <= 12) {
                RemoveNewFeatureConnector(ref MinValue);
                RemoveNewFeatureConnector(ref MaxValue);
                return;
            }

            addMinMaxConnectors();

            if (ConnectorList.FindConnectorByConID(11) == null) {
                ConnectorList.Add(MinValue);
            }

            if (ConnectorList.FindConnectorByConID(12) == null) {
                ConnectorList.Add(MaxValue);
            }
        }


        #region -------------- ISerialize -------------
        /// <summary>
        /// The version byte precedes the base data, and DeSerialize rejects any version other than
        /// 1.
        /// </summary>
        public void Serialize(SerializeMfc serializer, Stream stream) {
            stream.WriteByte(mySerializeVersion);
            base.Serialize(serializer, stream);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream) {
            byte version = (byte)stream.ReadByte();
            if (version == 1) {
                base.DeSerialize(serializer, stream);
            } else {
                throw new NotSupportedException("Version of ParameterPortMfc is wrong. Version found = " + version.ToString());
            }
        }
        #endregion
    }
}
