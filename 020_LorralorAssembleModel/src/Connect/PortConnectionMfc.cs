/*
 * Links one PortConnector acting as source to one acting as sink and turns the source's value into
 * the value the sink receives. The connector value types and the PortConnectionValues in ModeProp
 * decide how: a direct move clamps to the sink range, a boolean source maps its min or max to
 * chosen values, a number feeding a boolean maps two source ranges to the sink's min and max, and
 * other pairs use linear scaling. Attach registers the connection with the function block and both
 * connectors, and Dispose removes it again. Serialize and DeSerialize store the mode values and,
 * outside copy mode, both ends by block GUID, port address and connector ID, rebuilding Source and
 * Sink on load.
 */
using System;
using System.IO;

using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Ports;
namespace Lorralor.Assemble.Model.Connect
{
    public class PortConnectionMfc : IModeObject, IDisposable, ISerializeMfc
    {
        /// <summary>
        /// Holds a single PortConnectionValues entry; ModeProp is set from Values[0] by the full
        /// constructor and after loading.
        /// </summary>
        private PortConnectionValuesList valuesList;
        private string sourceFBGuid;
        /// <summary>
        /// The address and connector-ID fields are fallbacks: the matching properties return the
        /// live values from Source or Sink once those are set, and these fields only while they are
        /// not.
        /// </summary>
        private ushort sourceFBAddress;
        private byte sourcePortConID;
        private string sinkFBGuid;
        private ushort sinkFBAddress;
        private byte sinkPortConID;
        private PortConnectionValues modeProp;
        public PortConnector Source;
        public PortConnector Sink;
        private FunctionBlockMfc functionBlock;
        private bool isBooleanSource;
        /// <summary>
        /// Set by UpdateValueKinds: true when the source is Number and the sink Boolean. Together
        /// with isBooleanSource it picks the branch ConvertValue takes and decides whether the
        /// Cb*Source and Cb*Sink properties have any effect.
        /// </summary>
        private bool isNumberToBoolean;
        private bool isVirtual;
        public bool IsDisposing;
        private byte fileVersion = 2;
        /// <summary>
        /// Leaves Source, Sink and modeProp unset; DeSerialize relies on FB being set here to look
        /// up blocks, and it fills in the rest.
        /// </summary>
        public PortConnectionMfc(FunctionBlockMfc fb)
        {
            this.FB = fb;
            this.valuesList = new PortConnectionValuesList();
            this.valuesList.AdjustCountNew(1);
        }

        /// <summary>
        /// Passes old's function block, connectors and ModeProp object on, so the new connection
        /// attaches to the same ports and works on the same mode values object.
        /// </summary>
        public PortConnectionMfc(PortConnectionMfc old)
            : this(old.FB, old.Source, old.Sink, old.ModeProp)
        {
        }

        public PortConnectionMfc(FunctionBlockMfc fb, PortConnector source, PortConnector sink, PortConnectionValues modeProp)
        {
            this.FB = fb;
            this.valuesList = new PortConnectionValuesList();
            this.valuesList.AdjustCountNew(1);
            this.valuesList.Values[0] = modeProp;
            this.modeProp = modeProp;
            // The connection is wired up only when both connectors and their ports exist;
            // otherwise Source and Sink stay null. ApplyDefaultMode must run before Attach,
            // because Attach pushes a first value through ConvertValue using the mode it sets.
            if (source != null && sink != null && source.Port != null && sink.Port != null)
            {
                this.Source = source;
                this.SourceFBGuid = source.Port.FunctionBlock.Guid;
                this.Sink = sink;
                this.SinkFBGuid = sink.Port.FunctionBlock.Guid;
                this.ApplyDefaultMode();
                this.Attach(true);
            }
        }

        public string SourceFBGuid
        {
            get
            {
                return this.sourceFBGuid;
            }
            set
            {
                this.sourceFBGuid = value;
            }
        }

        public ushort SourceFBAddress
        {
            get
            {
                if (this.Source != null && this.Source.Port != null)
                {
                    return this.Source.Port.FBAddress;
                }
                return this.sourceFBAddress;
            }
            set
            {
                this.sourceFBAddress = value;
            }
        }

        public byte SourcePortConID
        {
            get
            {
                if (this.Source != null)
                {
                    return this.Source.ConID;
                }
                return this.sourcePortConID;
            }
            set
            {
                this.sourcePortConID = value;
            }
        }

        public string SinkFBGuid
        {
            get
            {
                return this.sinkFBGuid;
            }
            set
            {
                this.sinkFBGuid = value;
            }
        }

        public ushort SinkFBAddress
        {
            get
            {
                if (this.Sink != null && this.Sink.Port != null)
                {
                    return this.Sink.Port.FBAddress;
                }
                return this.sinkFBAddress;
            }
            set
            {
                this.sinkFBAddress = value;
            }
        }

        public byte SinkPortConID
        {
            get
            {
                if (this.Sink != null)
                {
                    return this.Sink.ConID;
                }
                return this.sinkPortConID;
            }
            set
            {
                this.sinkPortConID = value;
            }
        }

        public event RssEventHandler ModeChanged;

        public void SignalModeChanged()
        {
            // While the schema is loading no event is raised; otherwise the value kinds are
            // refreshed first so listeners see the current flags.
            if (this.FB != null && !this.FB.Schema.IsLoading)
            {
                this.UpdateValueKinds();
                if (this.ModeChanged != null)
                {
                    this.ModeChanged(this);
                }
            }
        }

        public PortConnectionValues ModeProp
        {
            get
            {
                return this.modeProp;
            }
        }

        protected FunctionBlockMfc FB
        {
            get
            {
                return this.functionBlock;
            }
            set
            {
                this.functionBlock = value;
            }
        }

        /// <summary>
        /// True only when all four bounds are set. The boolean modes below reuse the same four
        /// ModeProp fields with other meanings, so the kind flags decide which property is
        /// meaningful.
        /// </summary>
        public bool CbConvertChecked
        {
            get
            {
                return this.ModeProp.FromMaxValue.HasValue && this.ModeProp.ToMaxValue.HasValue && this.ModeProp.FromMinValue.HasValue && this.ModeProp.ToMinValue.HasValue;
            }
            set
            {
                // Turning it on fills only the missing bounds and keeps those already set: From
                // takes the source range, and To takes the sink range, or the source range again
                // when the sink is Boolean. Example: source 0..100 and a number sink 0..10 give
                // From 0..100 and To 0..10. Turning it off clears all four.
                if (value)
                {
                    if (!this.ModeProp.FromMinValue.HasValue)
                    {
                        this.ModeProp.FromMinValue = (DoubleN)this.Source.Min;
                    }
                    if (!this.ModeProp.FromMaxValue.HasValue)
                    {
                        this.ModeProp.FromMaxValue = (DoubleN)this.Source.Max;
                    }
                    if (this.Sink.ValueType == PortConnectorValueTypes.Boolean)
                    {
                        if (!this.ModeProp.ToMinValue.HasValue)
                        {
                            this.ModeProp.ToMinValue = (DoubleN)this.Source.Min;
                        }
                        if (!this.ModeProp.ToMaxValue.HasValue)
                        {
                            this.ModeProp.ToMaxValue = (DoubleN)this.Source.Max;
                        }
                    }
                    else
                    {
                        if (!this.ModeProp.ToMinValue.HasValue)
                        {
                            this.ModeProp.ToMinValue = (DoubleN)this.Sink.Min;
                        }
                        if (!this.ModeProp.ToMaxValue.HasValue)
                        {
                            this.ModeProp.ToMaxValue = (DoubleN)this.Sink.Max;
                        }
                    }
                }
                else
                {
                    this.ModeProp.FromMaxValue = (DoubleN)null;
                    this.ModeProp.ToMaxValue = (DoubleN)null;
                    this.ModeProp.FromMinValue = (DoubleN)null;
                    this.ModeProp.ToMinValue = (DoubleN)null;
                }
            }
        }

        /// <summary>
        /// For a boolean source, ToMaxValue is what the sink gets when the source is at its max;
        /// for any other source type the getter is false and the setter changes nothing.
        /// </summary>
        public bool CbOnSourceChecked
        {
            get
            {
                return this.isBooleanSource && this.ModeProp.ToMaxValue.HasValue;
            }
            set
            {
                if (this.isBooleanSource)
                {
                    if (value)
                    {
                        // Defaults to the sink's maximum; an existing value is kept.
                        if (!this.ModeProp.ToMaxValue.HasValue)
                        {
                            this.ModeProp.ToMaxValue = (DoubleN)this.Sink.Max;
                        }
                    }
                    else
                    {
                        this.ModeProp.ToMaxValue = (DoubleN)null;
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart for the source's min: ToMinValue, defaulting to the sink's minimum.
        /// </summary>
        public bool CbOffSourceChecked
        {
            get
            {
                return this.isBooleanSource && this.ModeProp.ToMinValue.HasValue;
            }
            set
            {
                if (this.isBooleanSource)
                {
                    if (value)
                    {
                        if (!this.ModeProp.ToMinValue.HasValue)
                        {
                            this.ModeProp.ToMinValue = (DoubleN)this.Sink.Min;
                        }
                    }
                    else
                    {
                        this.ModeProp.ToMinValue = (DoubleN)null;
                    }
                }
            }
        }

        /// <summary>
        /// For a number source feeding a boolean sink, FromMaxValue..ToMaxValue is the source range
        /// that drives the sink to its max. Turning it on with nothing set defaults both ends to
        /// the source max, so only that exact value matches until the range is widened.
        /// </summary>
        public bool CbOnSinkCheckVal
        {
            get
            {
                return this.isNumberToBoolean && (this.ModeProp.FromMaxValue.HasValue && this.ModeProp.ToMaxValue.HasValue);
            }
            set
            {
                if (this.isNumberToBoolean)
                {
                    if (value)
                    {
                        if (!this.ModeProp.FromMaxValue.HasValue)
                        {
                            this.ModeProp.FromMaxValue = (DoubleN)this.Source.Max;
                        }
                        if (!this.ModeProp.ToMaxValue.HasValue)
                        {
                            this.ModeProp.ToMaxValue = (DoubleN)this.Source.Max;
                        }
                    }
                    else
                    {
                        this.ModeProp.FromMaxValue = (DoubleN)null;
                        this.ModeProp.ToMaxValue = (DoubleN)null;
                    }
                }
            }
        }

        /// <summary>
        /// Same for the range FromMinValue..ToMinValue that drives the sink to its min, defaulting
        /// to the source min. Unlike the other setters, this one re-runs ConvertValue whenever the
        /// number-to-boolean case applies, so the sink is updated at once.
        /// </summary>
        public bool CbOffSinkCheckVal
        {
            get
            {
                return this.isNumberToBoolean && (this.ModeProp.FromMinValue.HasValue && this.ModeProp.ToMinValue.HasValue);
            }
            set
            {
                if (this.isNumberToBoolean)
                {
                    if (value)
                    {
                        if (!this.ModeProp.FromMinValue.HasValue)
                        {
                            this.ModeProp.FromMinValue = (DoubleN)this.Source.Min;
                        }
                        if (!this.ModeProp.ToMinValue.HasValue)
                        {
                            this.ModeProp.ToMinValue = (DoubleN)this.Source.Min;
                        }
                    }
                    else
                    {
                        this.ModeProp.FromMinValue = (DoubleN)null;
                        this.ModeProp.ToMinValue = (DoubleN)null;
                    }
                    this.ConvertValue();
                }
            }
        }

        public bool IsVirtual
        {
            get
            {
                return this.isVirtual;
            }
            set
            {
                this.isVirtual = value;
            }
        }

        /// <summary>
        /// Event hooks are added only when attach is true, but ConvertValue runs in both cases, so
        /// the sink gets a first value. Registration with the block and both connectors comes last,
        /// after that first value is applied.
        /// </summary>
        private void Attach(bool attach)
        {
            if (attach)
            {
                this.Source.ValueTypeChanged += new RssEventHandler(this.OnValueTypeChanged);
                this.Sink.ValueTypeChanged += new RssEventHandler(this.OnValueTypeChanged);
            }
            this.ConvertValue();
            if (attach)
            {
                this.FB.AddConnection(this);
                this.Source.AddSourceConnection(this);
                this.Sink.AddSinkConnection(this);
            }
        }

        /// <summary>
        /// Detaches from the old sink (event and sink registration) before switching. It then
        /// rebuilds the default mode because the value kinds depend on the sink type, pushes the
        /// current value and registers with the new sink. The registration with FB is left as it
        /// was.
        /// </summary>
        public void ChangeSink(PortConnector newSink)
        {
            this.Sink.ValueTypeChanged -= new RssEventHandler(this.OnValueTypeChanged);
            this.Sink.RemoveSinkConnection(this);
            this.Sink = newSink;
            this.Sink.ValueTypeChanged += new RssEventHandler(this.OnValueTypeChanged);
            this.ApplyDefaultMode();
            this.ConvertValue();
            this.Sink.AddSinkConnection(this);
        }

        /// <summary>
        /// Any type change at either end resets the mode to its defaults for the new types.
        /// </summary>
        private void OnValueTypeChanged(object sender)
        {
            this.ApplyDefaultMode();
        }

        /// <summary>
        /// Replaces the mode values object used by ConvertValue with the one given.
        /// </summary>
        public void DoModeChanged(object oValues, int modus)
        {
            this.modeProp = (PortConnectionValues)oValues;
        }

        private void UpdateValueKinds()
        {
            // Leaves both flags as they were when either end is missing. Example: a Boolean source
            // sets isBooleanSource; Number to Boolean sets isNumberToBoolean; Number to Number
            // leaves both false, which sends ConvertValue to linear scaling.
            if (this.Source != null && this.Sink != null)
            {
                this.isBooleanSource = (this.Source.ValueType == PortConnectorValueTypes.Boolean);
                this.isNumberToBoolean = (this.Source.ValueType == PortConnectorValueTypes.Number && this.Sink.ValueType == PortConnectorValueTypes.Boolean);
            }
        }

        private void ApplyDefaultMode()
        {
            // Kinds are refreshed first because the Cb setters below do nothing unless the
            // matching flag is set. Each setter is given !directMove: when the source forces a
            // direct move the relevant bounds are cleared, otherwise missing bounds get their
            // defaults and existing ones stay. Only one group of properties is touched per call.
            this.UpdateValueKinds();
            bool directMove = this.Source.ForceDirectMove(this.Sink);
            this.ModeProp.DirectMove = directMove;
            if (this.isBooleanSource)
            {
                this.CbOnSourceChecked = !directMove;
                this.CbOffSourceChecked = !directMove;
                return;
            }
            if (this.isNumberToBoolean)
            {
                this.CbOnSinkCheckVal = !directMove;
                this.CbOffSinkCheckVal = !directMove;
                return;
            }
            this.CbConvertChecked = !directMove;
        }

        /// <summary>
        /// Returns true when it produced a value and passed it to ApplyToSink, and false when
        /// nothing was passed on.
        /// </summary>
        public bool ConvertValue()
        {
            // A LinkOnly end on either side carries no value, so nothing is passed on.
            if (this.Source.ValueType == PortConnectorValueTypes.LinkOnly)
            {
                return false;
            }
            if (this.Sink.ValueType == PortConnectorValueTypes.LinkOnly)
            {
                return false;
            }
            bool flag = false;
            if (this.Source.Value.HasValue)
            {
                if (this.ModeProp.DirectMove)
                {
                    // Strings are copied as they are; numbers are clamped to the sink range.
                    // Example: with sink 0..10, source 12 gives 10, source -3 gives 0 and source 7
                    // gives 7.
                    if (this.Source.Value.IsString)
                    {
                        this.ModeProp.LastValue = this.Source.Value;
                    }
                    else if (this.Source.Value < (DoubleN)this.Sink.Min)
                    {
                        this.ModeProp.LastValue = (DoubleN)this.Sink.Min;
                    }
                    else if (this.Source.Value > (DoubleN)this.Sink.Max)
                    {
                        this.ModeProp.LastValue = (DoubleN)this.Sink.Max;
                    }
                    else
                    {
                        this.ModeProp.LastValue = this.Source.Value;
                    }
                    flag = true;
                }
                else if (this.isBooleanSource)
                {
                    // Output comes only when the source's value equals its min or max and the
                    // matching target value is set; any other source value leaves the sink as it
                    // is.
                    if (this.CbOnSourceChecked || this.CbOffSourceChecked)
                    {
                        if (this.Source.Value.Value == this.Source.Min && this.ModeProp.ToMinValue.HasValue)
                        {
                            this.ModeProp.LastValue = this.ModeProp.ToMinValue;
                            flag = true;
                        }
                        else if (this.Source.Value.Value == this.Source.Max && this.ModeProp.ToMaxValue.HasValue)
                        {
                            this.ModeProp.LastValue = this.ModeProp.ToMaxValue;
                            flag = true;
                        }
                    }
                }
                else if (this.isNumberToBoolean)
                {
                    if (this.CbOffSinkCheckVal || this.CbOnSinkCheckVal)
                    {
                        // Both range checks run in turn, so where the ranges overlap the max range
                        // wins. Example: FromMin 0, ToMin 20, FromMax 80, ToMax 100: source 10
                        // gives the sink min, 90 gives the sink max, and 50 gives nothing.
                        if (this.Source.Value.Value >= this.ModeProp.FromMinValue.Value && this.Source.Value.Value <= this.ModeProp.ToMinValue.Value)
                        {
                            this.ModeProp.LastValue = (DoubleN)this.Sink.Min;
                            flag = true;
                        }
                        if (this.Source.Value.Value >= this.ModeProp.FromMaxValue.Value && this.Source.Value.Value <= this.ModeProp.ToMaxValue.Value)
                        {
                            this.ModeProp.LastValue = (DoubleN)this.Sink.Max;
                            flag = true;
                        }
                    }
                }
                else if (this.CbConvertChecked)
                {
                    // Scales the source value from FromMin..FromMax to ToMin..ToMax through
                    // MathMfc.ConvertLinear, passing the sink's decimal places.
                    double newValue = Lorralor.Assemble.Model.Compatibility.MathMfc.ConvertLinear(this.Source.Value.Value, this.ModeProp.FromMinValue.Value, this.ModeProp.FromMaxValue.Value, this.ModeProp.ToMinValue.Value, this.ModeProp.ToMaxValue.Value, (int)this.Sink.DecimalPlaces);
                    flag = true;
                    this.ModeProp.LastValue = (DoubleN)newValue;
                }
            }
            else
            {
                // A source without a value always yields output: the mode's EmptyValue is sent to
                // the sink.
                this.ModeProp.LastValue = this.ModeProp.EmptyValue;
                flag = true;
            }
            if (flag)
            {
                this.ApplyToSink();
            }
            return flag;
        }

        private void ApplyToSink()
        {
            // Rounds to the sink's decimal places only when they differ from the source's and
            // there is a value; otherwise LastValue goes through unchanged.
            if (this.Sink.DecimalPlaces != this.Source.DecimalPlaces && this.ModeProp.LastValue.HasValue)
            {
                this.Sink.ConnValue = (DoubleN)Lorralor.Assemble.Model.Compatibility.MathMfc.Round(this.ModeProp.LastValue.Value, this.Sink.DecimalPlaces);
            }
            else
            {
                this.Sink.ConnValue = this.ModeProp.LastValue;
            }
            // ConnValue is always stored. ChangeValue, which passes on the source's last-modified
            // ticks, is called only when the sink does not block connections and its port's
            // FreigabeEIC is set, or when the sink's ConID is 2.
            if ((!this.Sink.BlockConnections && this.Sink.Port.FreigabeEIC) || this.Sink.ConID == 2)
            {
                this.Sink.ChangeValue(this.Sink.ConnValue, this.Source.LastModifiedTicks);
            }
        }

        public virtual void Dispose()
        {
            // IsDisposing is set before anything is torn down. Deregistration from the block and
            // both connectors happens only when all three are present; the event and mode values
            // are cleared and the values list disposed in every case.
            this.IsDisposing = true;
            if (this.Source != null)
            {
                this.Source.ValueTypeChanged -= new RssEventHandler(this.OnValueTypeChanged);
            }
            if (this.Sink != null)
            {
                this.Sink.ValueTypeChanged -= new RssEventHandler(this.OnValueTypeChanged);
            }
            if (this.Source != null && this.Sink != null && this.FB != null)
            {
                this.FB.RemoveConnectionModeClient(this);
                this.Source.RemoveSourceConnection(this);
                this.Sink.RemoveSinkConnection(this);
                this.FB.RemoveConnection(this);
                this.FB = null;
            }
            this.ModeChanged = null;
            this.modeProp = null;
            this.valuesList.Dispose();
        }

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // Layout: version byte (currently 2), the values list, then outside copy mode the
            // source GUID, its address as a count and its connector ID byte, followed by the same
            // three for the sink. In copy mode only the values are written, and reading stops at
            // the same point.
            stream.WriteByte(this.fileVersion);
            serializer.Serialize(stream, this.valuesList);
            if (serializer.COPYMODE)
            {
                return;
            }
            stream.Write(serializer.SerializeString(this.SourceFBGuid));
            // The address and ID come from the getters, so the live connector's values are written
            // when Source and Sink are set.
            serializer.SerializeCount(stream, (uint)this.SourceFBAddress);
            stream.WriteByte(this.SourcePortConID);
            stream.Write(serializer.SerializeString(this.SinkFBGuid));
            serializer.SerializeCount(stream, (uint)this.SinkFBAddress);
            stream.WriteByte(this.SinkPortConID);
        }

        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte b = (byte)stream.ReadByte();
            // Versions 1 and 2 share one layout and differ only in where block GUIDs are looked
            // up; any other byte throws NotSupportedException.
            switch (b)
            {
                case 1:
                    {
                        this.DeSerializeVersion(serializer, stream, 1);
                        break;
                    }
                case 2:
                    {
                        this.DeSerializeVersion(serializer, stream, 2);
                        break;
                    }
                default:
                    {
                        throw new NotSupportedException("PortConnectionObject Version not supported" + ((int)b).ToString());
                    }
            }

        }

        private void DeSerializeVersion(SerializeMfc serializer, Stream stream, byte blockType)
        {
            // A fresh values list replaces the one created by the constructor before it is filled
            // from the stream.
            this.valuesList = new PortConnectionValuesList();
            serializer.DeSerialize(stream, this.valuesList);
            if (!serializer.COPYMODE)
            {
                string sourceFBGuid = serializer.DeSerializeString(stream);
                FunctionBlockMfc fBById2;
                // An empty GUID means no block. Version 1 searches from this.FB and version 2 from
                // FB.Schema.FunctionBlock, so either path needs FB set beforehand.
                if (sourceFBGuid == string.Empty)
                {
                    fBById2 = null;
                }
                else
                {
                    if (blockType == 1)
                    {
                        fBById2 = this.FB.FindFBGuid(sourceFBGuid);
                    }
                    else
                    {
                        fBById2 = this.FB.Schema.FunctionBlock.FindFBGuid(sourceFBGuid);
                    }
                }
                // SourceFBGuid is updated only when the block is found; the address and connector
                // ID are read in any case, so the stream position stays right.
                if (fBById2 != null)
                {
                    this.SourceFBGuid = fBById2.Guid;
                }
                this.SourceFBAddress = (ushort)serializer.DeSerializeCount(stream);
                this.SourcePortConID = (byte)stream.ReadByte();
                // The local is reused for the sink's GUID, so from here on it holds the sink block
                // GUID, which the error message below also uses.
                sourceFBGuid = serializer.DeSerializeString(stream);
                FunctionBlockMfc fBById;
                if (sourceFBGuid == string.Empty)
                {
                    fBById = null;
                }
                else
                {
                    if (blockType == 1)
                    {
                        fBById = this.FB.FindFBGuid(sourceFBGuid);
                    }
                    else
                    {
                        fBById = this.FB.Schema.FunctionBlock.FindFBGuid(sourceFBGuid);
                    }
                }
                if (fBById != null)
                {
                    this.SinkFBGuid = fBById.Guid;
                }
                this.SinkFBAddress = (ushort)serializer.DeSerializeCount(stream);
                this.SinkPortConID = (byte)stream.ReadByte();
                PortBaseMfc portBaseByAddress = fBById2 != null ? fBById2.FindFBAddress(this.sourceFBAddress) : null;
                PortBaseMfc portBaseByAddress2 = fBById != null ? fBById.FindFBAddress(this.sinkFBAddress) : null;
                // An end whose block or port is not in the schema cannot be attached. The entry
                // has been read completely, so the caller can leave it out and go on loading.
                if (portBaseByAddress == null || portBaseByAddress2 == null)
                {
                    throw new InvalidDataException("PortConnection end not found: " + this.SourceFBGuid + "/" + this.sourceFBAddress.ToString() + " -> " + sourceFBGuid + "/" + this.sinkFBAddress.ToString());
                }
                // A connector ID not present on a found port gets a new LinkOnly connector, for
                // which ConvertValue passes nothing on.
                this.Source = portBaseByAddress.FindConnector(this.sourcePortConID);
                if (this.Source == null)
                {
                    this.Source = new PortConnector(portBaseByAddress, this.sourcePortConID, true, true, PortConnectorValueTypes.LinkOnly);
                }
                this.Sink = portBaseByAddress2.FindConnector(this.sinkPortConID);
                if (this.Sink == null)
                {
                    this.Sink = new PortConnector(portBaseByAddress2, this.sinkPortConID, true, true, PortConnectorValueTypes.LinkOnly);
                }
            }
            // ModeProp is taken from the loaded list before AdjustCountNew(1) is called, and the
            // value kinds are set before Attach so that ConvertValue picks the right branch.
            // Attach registers only outside copy mode.
            this.modeProp = this.valuesList.Values[0];
            this.valuesList.AdjustCountNew(1);
            this.UpdateValueKinds();
            this.Attach(!serializer.COPYMODE);
        }
    }
}
