/*
 * Links a view-model port to the module it sits on, and keeps three things in step: the module's
 * port list, the underlying BasicPortBaseMfc model's module and address, and any subscribers.
 * SetModul detaches the port from its old module, attaches the new one, writes the change into the
 * model, and then raises ModulChanged, plus ActiveChanged when the assigned state flips. The
 * display properties build their text from the model's addresses and choose either the
 * function-block name or the module-based name. Serialization writes a version byte ahead of the
 * base data. Deserialization rebinds the module from FunctionBlock.Schema afterwards, so the
 * schema's module table must already be filled.
 */
namespace Lorralor.Assemble.ViewModel.Ports
{
  using System;

  using Lorralor.Assemble.Model.Common;
  using Lorralor.Assemble.Model.Modules;
  using Lorralor.Assemble.Model.Ports;
  using Lorralor.Assemble.Model.Ports.Futus;
  using Lorralor.Assemble.Model.Serializer;
  using Lorralor.Assemble.ViewModel.Common;
  using Lorralor.Assemble.ViewModel.Modules;

  public abstract partial class BasicPortBase : PortBase, ISerializeMfc
  {
    /// <summary>
    /// Written first by Serialize; DeSerialize accepts only the value 1.
    /// </summary>
    private byte serialVersion = 1;

    /// <summary>
    /// Backing field for Modul, changed only by SetModul, InitModul and Dispose, which also keep
    /// the module's port list in step with it.
    /// </summary>
    private ModulBase Modul_;

    /// <summary>
    /// Delegate behind the ModulChanged accessors; Dispose sets it to null, which drops every
    /// subscriber.
    /// </summary>
    private RssEventHandler modulChanged;

    public BasicPortBase(BasicPortBaseMfc mfcPort)
      : base(mfcPort)
    {
    }

    /// <summary>
    /// Typed view over the base property; the getter's cast throws if the base holds a model of
    /// another type.
    /// </summary>
    public new BasicPortBaseMfc PortMfc
    {
      get
      {
        return (BasicPortBaseMfc)base.PortMfc;
      }

      set
      {
        base.PortMfc = value;
      }
    }

    public bool IsAssigned
    {
      get
      {
        // Being unassigned means holding the NoModule placeholder or no module at all.
        if (this.Modul == null || this.Modul == FunctionBlock.Schema.NoModule)
        {
          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// A port is active while it sits on a real module; ActiveChanged is raised when that changes.
    /// </summary>
    public bool IsActive
    {
      get
      {
        return this.IsAssigned;
      }
    }

    /// <summary>
    /// Raised only by SetModul, when IsActive differs before and after the call; InitModul,
    /// DeSerialize's direct paths and Dispose never raise it.
    /// </summary>
    public event RssEventHandler ActiveChanged;

    /// <summary>
    /// Read straight from the model, so it shows the address from the last SetModul or from
    /// deserialized data.
    /// </summary>
    public ushort MAddress
    {
      get
      {
        return this.PortMfc.MAddress;
      }
    }

    public ModulBase Modul
    {
      get
      {
        return this.Modul_;
      }
    }

    /// <summary>
    /// The order matters: the old activity is captured first, the port leaves the old module's list
    /// before the field changes, and the model is updated before the new module's AddPort sees the
    /// port. Example: moving from NoModule to a real module turns IsActive from false to true, so
    /// both events fire; moving between two real modules fires only ModulChanged.
    /// </summary>
    public void SetModul(ModulBase modul, ushort newMAddress)
    {
      // Must be read before the field changes, otherwise the final comparison could never detect a
      // flip.
      bool wasActive = this.IsActive;
      if (this.Modul_ != null)
      {
        // Without this the previous module would keep listing the port after it moves.
        this.Modul_.RemovePort(this);
      }

      this.Modul_ = modul;

      if (this.Modul_ != null)
      {
        // The model receives the new module's own model object together with the new address.
        this.PortMfc.SetModul(this.Modul_.ModulMfc, newMAddress);
        this.Modul_.AddPort(this);
      }
      else
      {
        // A null module still stores the new address in the model.
        this.PortMfc.SetModul(null, newMAddress);
      }

      // ModulChanged always fires, even when the same module and address are passed again.
      this.SignalModulChanged();
      if (wasActive != this.IsActive && this.ActiveChanged != null)
      {
        this.ActiveChanged(this);
      }
    }

    /// <summary>
    /// Lock-free subscription: each pass builds a combined delegate from a snapshot and stores it
    /// only if the field still equals that snapshot. If another thread changed the field in
    /// between, CompareExchange returns the newer value and the loop retries, so concurrent
    /// subscriptions are not lost.
    /// </summary>
    public event RssEventHandler ModulChanged
    {
      add
      {
        RssEventHandler eventHandler = this.modulChanged;
        RssEventHandler comparand;
        do
        {
          comparand = eventHandler;
          RssEventHandler value2 = (RssEventHandler)Delegate.Combine(comparand, value);
          eventHandler = System.Threading.Interlocked.CompareExchange(ref this.modulChanged, value2, comparand);
        }
        while (eventHandler != comparand);
      }

      remove
      {
        RssEventHandler eventHandler = this.modulChanged;
        RssEventHandler comparand;
        do
        {
          comparand = eventHandler;
          // Delegate.Remove drops the last matching entry; removing a handler that was never added
          // leaves the list unchanged.
          RssEventHandler value2 = (RssEventHandler)Delegate.Remove(comparand, value);
          eventHandler = System.Threading.Interlocked.CompareExchange(ref this.modulChanged, value2, comparand);
        }
        while (eventHandler != comparand);
      }
    }

    /// <summary>
    /// Passes this port as sender and does nothing when there are no subscribers; SetModul,
    /// InitModul and RefreshModulAssignment all rely on it.
    /// </summary>
    protected void SignalModulChanged()
    {
      if (this.modulChanged != null)
      {
        this.modulChanged(this);
      }
    }

    /// <summary>
    /// Unlike SetModul, this neither detaches a previous module nor updates the model nor raises
    /// ActiveChanged, and modul must be non-null because AddPort is called unconditionally.
    /// </summary>
    protected void InitModul(ModulBase modul)
    {
      this.Modul_ = modul;
      this.Modul_.AddPort(this);
      this.SignalModulChanged();
    }

    /// <summary>
    /// Pure delegation to the model port.
    /// </summary>
    public bool GetPortValue()
    {
      return this.PortMfc.GetPortValue();
    }

    public bool SetPortValue()
    {
      return this.PortMfc.SetPortValue();
    }

    /// <summary>
    /// Takes the format for the current type name and puts MAddress into placeholder {0}.
    /// </summary>
    public virtual string DisplayPortNameM
    {
      get
      {
        return this.GetDisplayPortNameM(this.GetCurrentTypeName());
      }
    }

    protected string GetDisplayPortNameM(string strPortTypeName)
    {
      return string.Format(this.GetPortNameFormat(strPortTypeName), this.PortMfc.MAddress);
    }

    public string DisplayPortNameFBorM
    {
      get
      {
        // Falls back to the module-based name when there is no function block or when FBAddress is
        // 65535, the largest ushort value.
        if (this.FunctionBlock == null || this.PortMfc.FBAddress == 65535)
        {
          return this.DisplayPortNameM;
        }
        else
        {
          return this.DisplayPortNameFB;
        }
      }
    }

    public virtual string DisplayNameValueFBorM
    {
      get
      {
        // Without a current value only the name is shown; otherwise " -> " and ValueString are
        // appended.
        if (this.PortMfc.Current == null)
        {
          return this.DisplayPortNameFBorM;
        }

        return this.DisplayPortNameFBorM + " -> " + this.ValueString;
      }
    }

    public virtual string DisplayNamePinValueFBorM
    {
      get
      {
        // Same rule as DisplayNameValueFBorM, but it appends PinValueString.
        if (this.PortMfc.Current == null)
        {
          return this.DisplayPortNameFBorM;
        }

        return this.DisplayPortNameFBorM + " -> " + this.PinValueString;
      }
    }

    /// <summary>
    /// Without a module the text is just the address. Split modules show their text address, the
    /// separator, and a per-type pin or address. ComSplit converts the address to a zero-based pin
    /// and adds 1, so pin 0 is shown as "1".
    /// </summary>
    public virtual string DisplayModulAssignment
    {
      get
      {
        if (this.Modul == null)
        {
          return this.MAddress.ToString();
        }
        else if (this.Modul.ModulType == ModulTypes.ComSplit) // 11
        {
          return this.Modul.GetTextAddress() + BasicPortBase.DISPLAY_MODUL_SEPARATOR +
                 (this.Modul.GetPinFromMAddress(this.MAddress) + 1).ToString();
        }
        else if (this.Modul.ModulType == ModulTypes.DynamicComSplit || this.Modul.ModulType == ModulTypes.DynamicInOut)
        {
          // Dynamic module types treat MAddress as one-based when indexing AddressAssignment, so
          // MAddress 2 reads element 1.
          return this.Modul.GetTextAddress() + BasicPortBase.DISPLAY_MODUL_SEPARATOR +
                 ((IDynamicPins)this.Modul).AddressAssignment[this.MAddress - 1].ToString();
        }
        else
        {
          return this.Modul.GetTextAddress() + BasicPortBase.DISPLAY_MODUL_SEPARATOR +
                 (this.MAddress).ToString();
        }
      }
    }

    /// <summary>
    /// Subscribers are cleared first, the port then leaves its module's list, and the base disposal
    /// runs last.
    /// </summary>
    public override void Dispose()
    {
      this.modulChanged = null;

      if (this.Modul_ != null)
      {
        this.Modul_.RemovePort(this);
        this.Modul_ = null;
      }

      base.Dispose();
    }

    /// <summary>
    /// The version byte comes before the base data, and DeSerialize reads in the same order.
    /// </summary>
    public void Serialize(SerializeMfc serializer, System.IO.Stream stream)
    {
      stream.WriteByte(this.serialVersion);
      base.Serialize(serializer, stream);
    }

    public void DeSerialize(SerializeMfc serializer, System.IO.Stream stream)
    {
      // At end of stream ReadByte returns -1, which the cast turns into 255, so the check throws
      // NotSupportedException.
      byte version = (byte)stream.ReadByte();
      if (version != 1)
      {
        throw new System.NotSupportedException("Not supported version: " + version);
      }

      base.DeSerialize(serializer, stream);

      // The base data has restored the model's module, so the view-model link is rebuilt from it.
      // With no model module the port goes to the NoModule placeholder at address 65535. Otherwise
      // the module is looked up by ID in the schema's ModulesRss and the deserialized MAddress is
      // kept. Both paths go through SetModul, so both raise its events.
      if (this.PortMfc.Modul == null)
      {
        this.SetModul(FunctionBlock.Schema.NoModule, 65535);
      }
      else
      {
        this.SetModul(FunctionBlock.Schema.ModulesRss[this.PortMfc.Modul.ID], this.PortMfc.MAddress);
      }
    }

    /// <summary>
    /// Splits the flags into single values and returns true at the first one the port matches. It
    /// returns false when no flag matches or when none are set. Each case checks PortType, and many
    /// also check ConfigType.
    /// </summary>
    public virtual bool IsAssignableTo(AssignablePortTypes types)
    {
      foreach (Enum toAssign in types.GetIndividualFlags())
      {
        bool isAssignable = false;
        if (toAssign is AssignablePortTypes)
        {
          switch ((AssignablePortTypes)toAssign)
          {
            case AssignablePortTypes.Sensor_NTC:
              {
                // && binds tighter than ||, so each NTC config check pairs only with its own port
                // type, while SENSOR_NTC matches with any config.
                if ((PortTypes)this.PortMfc.PortType == PortTypes.SENSOR_NTC ||
                    (PortTypes)this.PortMfc.PortType == PortTypes.REAL && this.PortMfc.ConfigType == (ushort)EPortTconfig.NTC ||
                    (PortTypes)this.PortMfc.PortType == PortTypes.ANALOG_INPUT && this.PortMfc.ConfigType == (ushort)EPortTconfig.NTC)
                {
                  isAssignable = true;
                }
              }

              break;
            // Ressistance type is selectable. There is no specific physical value measured.
            // The resistor value is provided by the module definition
            case AssignablePortTypes.Resistor_8:
              if ((PortTypes)this.PortMfc.PortType == PortTypes.ANALOG_INPUT && this.PortMfc.ConfigType == (ushort)EPortTconfig.RES_8)
              {
                isAssignable = true;
              }

              break;
            case AssignablePortTypes.Resistor_1:
              if ((PortTypes)this.PortMfc.PortType == PortTypes.ANALOG_INPUT && this.PortMfc.ConfigType == (ushort)EPortTconfig.RES_1)
              {
                isAssignable = true;
              }

              break;
            case AssignablePortTypes.Resistor_2:
              if ((PortTypes)this.PortMfc.PortType == PortTypes.ANALOG_INPUT && this.PortMfc.ConfigType == (ushort)EPortTconfig.RES_2)
              {
                isAssignable = true;
              }

              break;
            case AssignablePortTypes.Resistor_3:
              if ((PortTypes)this.PortMfc.PortType == PortTypes.ANALOG_INPUT && this.PortMfc.ConfigType == (ushort)EPortTconfig.RES_3)
              {
                isAssignable = true;
              }

              break;
            case AssignablePortTypes.Resistor_6:
              if ((PortTypes)this.PortMfc.PortType == PortTypes.ANALOG_INPUT && this.PortMfc.ConfigType == (ushort)EPortTconfig.RES_6)
              {
                isAssignable = true;
              }

              break;
            case AssignablePortTypes.Resistor_7:
              if ((PortTypes)this.PortMfc.PortType == PortTypes.ANALOG_INPUT && this.PortMfc.ConfigType == (ushort)EPortTconfig.RES_7)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Temperature:
              // Matches REAL ports whose config TemperatureUtils counts as a temperature sensor,
              // or classic sensors of any type except the three excluded ones.
              if (((PortTypes)this.PortMfc.PortType == PortTypes.REAL && TemperatureUtils.IsTemperatureSensor(this.PortMfc.ConfigType)) ||
                  ((PortTypes)this.PortMfc.PortType == PortTypes.SENSOR_CLASSIC &&
                  this.PortMfc.ConfigType != (int)ESensorType.ST_NTC &&
                  this.PortMfc.ConfigType != (int)ESensorType.ST_DIGITAL_INPUT_Y3 &&
                  this.PortMfc.ConfigType != (int)ESensorType.ST_HARTTEMP))
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Humitidy:

              // Humidity matches a REAL port with the FUTUSMODULRH config, or any dew-point
              // extension port.
              if (((PortTypes)this.PortMfc.PortType == PortTypes.REAL && this.PortMfc.ConfigType == (ushort)EPortRealconfig.FUTUSMODULRH) ||
                  (PortTypes)this.PortMfc.PortType == PortTypes.EXTENSION_DEW_POINT)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Pressure:
              // The ushort casts compare the same values as the enum comparisons used in the other
              // cases.
              if ((ushort)this.PortMfc.PortType == (ushort)PortTypes.REAL && this.PortMfc.ConfigType == (ushort)EPortRealconfig.PRESSURE3 ||
                  (ushort)this.PortMfc.PortType == (ushort)PortTypes.EXTENSION_PRESSURE)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Temperature_NTC_UNI_V:
              if (this.PortMfc.PortType == PortTypes.ANALOG_INPUT2 ||
                  this.PortMfc.PortType == PortTypes.REAL && this.PortMfc.ConfigType == (ushort)EPortTconfig.NTC_UNI_V ||
                  this.PortMfc.PortType == PortTypes.ANALOG_INPUT && this.PortMfc.ConfigType == (ushort)EPortTconfig.NTC_UNI_V)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Bus_UART:
              if (this.PortMfc.PortType == PortTypes.INTEGER || this.PortMfc.PortType == PortTypes.UPTR)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Bus_Master:
              // Master accepts RS485 config 0 or 2, and Slave accepts 1 or 3, so no config matches
              // both.
              if (this.PortMfc.PortType == PortTypes.RS485 && (this.PortMfc.ConfigType == 0 || this.PortMfc.ConfigType == 2))
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Bus_Slave:
              if (this.PortMfc.PortType == PortTypes.RS485 && (this.PortMfc.ConfigType == 1 || this.PortMfc.ConfigType == 3))
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Analog:
              if (this.PortMfc.PortType == PortTypes.ANALOG_OUTPUT)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.ActivateSensor:
              if (this.PortMfc.PortType == PortTypes.ACTIVATE_HART)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.SpecificData:
              if (this.PortMfc.PortType == PortTypes.HART_DATA)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.HART_Data_1:
              if (this.PortMfc.PortType == PortTypes.HART_CONFIG)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.HART_CalData_1:
              if (this.PortMfc.PortType == PortTypes.HART_CALDATA || this.PortMfc.PortType == PortTypes.HART_CALDATA_CONFIG)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.HART_CMD_CA:
              if (this.PortMfc.PortType == PortTypes.HART_CMD_CA_197)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.HART_CMD_CB:
              if (this.PortMfc.PortType == PortTypes.HART_CMD_CB_198)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.HART_CMD_CC:
              if (this.PortMfc.PortType == PortTypes.HART_CMD_CC_199)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.HART_CMD_CD:
              if (this.PortMfc.PortType == PortTypes.HART_CMD_CD_200)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.HART_CMD_E2:
              if (this.PortMfc.PortType == PortTypes.HART_CMD_E2_227)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Digital_Out:

              if (this.PortMfc.PortType == PortTypes.PULSES || this.PortMfc.PortType == PortTypes.BINARY)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.UART_Sensor:

              // Assigned directly rather than through an if, which gives the same result as the
              // other cases.
              isAssignable = this.PortMfc.PortType == PortTypes.UART_SENSOR;

              break;

            case AssignablePortTypes.SPS_15V:
              if (this.PortMfc.PortType == PortTypes.SPOWER)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.NTC_Activate:
              if (this.PortMfc.PortType == PortTypes.NTC_ACTIVATE_RTH)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.UART_Rx_Tx_Data:
              if (this.PortMfc.PortType == PortTypes.STRING_RX ||
                  this.PortMfc.PortType == PortTypes.STRING_TX)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Zss_3:
              if (this.PortMfc.PortType == PortTypes.ZSS)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.Act_Rth_Nohart:
              if (this.PortMfc.PortType == PortTypes.ACTIVATE_RTH_NOHART)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.CAN_Receiver:
              if (this.PortMfc.PortType == PortTypes.CAN)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.CAN_Transmitter:
              if (this.PortMfc.PortType == PortTypes.CANTX)
              {
                isAssignable = true;
              }

              break;

            case AssignablePortTypes.CAN_Receive:
              if (this.PortMfc.PortType == PortTypes.CANRX)
              {
                isAssignable = true;
              }

              break;

            // Flags without a case leave isAssignable false, so the loop goes on to the next flag.
            default: break;
          }
        }

        if (isAssignable)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Returns the type stored in the model; subclasses may override it.
    /// </summary>
    public virtual AssignablePortTypes GetAssignablePortType()
    {
      return this.PortMfc.AssignablePortType;
    }

    /// <summary>
    /// Raises ModulChanged without changing any state, so subscribers can re-read module-dependent
    /// text such as DisplayModulAssignment.
    /// </summary>
    public void RefreshModulAssignment()
    {
      this.SignalModulChanged();
    }
  }
}
