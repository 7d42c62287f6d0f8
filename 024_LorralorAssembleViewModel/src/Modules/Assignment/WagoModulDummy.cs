/*
 * Builds placeholder module entries used for address assignment. Each constructor creates one pin
 * per channel, numbered from 1, and lets every pin accept the port types that the module's Type
 * allows. For one module type, the constructor that receives a module object replaces the
 * addresses of pins past the 32nd with those from the module's dynamic address assignment. IsValid
 * checks the entry's display address against the selected communication interface and stores the
 * derived order. When the address is invalid or already used, it marks this entry and any
 * conflicting entries with a visible error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Communication;
using Lorralor.Assemble.Model.Communication.Interfaces;

namespace Lorralor.Assemble.ViewModel.Modules.Assignment
{
  public class WagoModulDummy : ModulDummyBase
  {
    /// <summary>
    /// Position derived from the display address by IsValid; it changes only when address
    /// validation succeeds.
    /// </summary>
    private ushort _Order;
    private string _Firmware;

    public WagoModulDummy(ModulBase modul, UInt64 address, int count, string firmware, ModulTypes type)
      : base(address)
    {
      Firmware = firmware;
      // Type must be set before the port list is built, because GetValidPortTypesDummys switches
      // on it.
      Type = type;
      var portTypes = GetValidPortTypesDummys();
      for (int i = 0; i < count; i++)
      {
        var pin = new PinDummy { MAddress = (ushort)(i+1) };
        // Pins at index 32 and above take their address from the module's assignment values in
        // enumeration order: index 32 uses the first value and index 33 the second. If the module
        // does not implement IDynamicPins, they keep the sequential address i+1. If there are
        // fewer values than such pins, the array index throws.
        if (Type == ModulTypes.Helios750_7X6 && i > 31)
        {
          var dynmodul = modul as IDynamicPins;
          if (dynmodul != null)
          {
            var assign = dynmodul.AddressAssignment.Values.ToArray()[i - 32];
            pin.MAddress = Convert.ToUInt16(assign);
          }
        }
        pin.AssignableTypes.AddRange(portTypes);
        Pins.Add(pin);
      }
    }

    /// <summary>
    /// Same numbering without dynamic addresses: count pins get addresses 1 to count, and a count
    /// of zero or less gives no pins.
    /// </summary>
    public WagoModulDummy(UInt64 address, int count, string firmware, ModulTypes type)
      : base(address)
    {
      Firmware = firmware;
      Type = type;
      var portTypes = GetValidPortTypesDummys();
      for (int i = 0; i < count; i++)
      {
        var pin = new PinDummy { MAddress = (ushort)(i + 1) };
        pin.AssignableTypes.AddRange(portTypes);
        Pins.Add(pin);
      }
    }

    public ushort Order
    {
      get { return _Order; }
      set { _Order = value; }
    }

    public string Firmware
    {
      get { return _Firmware; }
      set { _Firmware = value; }
    }

    /// <summary>
    /// Returns a new list of the port types a pin of the current Type may take. DataModule and any
    /// type not listed give an empty list, so their pins accept no port type.
    /// </summary>
    private List<PortTypes> GetValidPortTypesDummys()
    {
      var portTypes = new List<PortTypes>();
      switch (Type)
      {
        case ModulTypes.Helios750_7X6:
          portTypes.Add(PortTypes.DynamicPin);
          portTypes.Add(PortTypes.FieldPort);
          break;
        case ModulTypes.DataModule:
          break;
        case ModulTypes.DigOut750_502:
        case ModulTypes.DigOut750_508:
        case ModulTypes.DigOut750_516:
        case ModulTypes.Relais750_523:
          portTypes.Add(PortTypes.DigitalOut);
          portTypes.Add(PortTypes.DigitalOutSecure);
          break;
        case ModulTypes.DigIn750_404:
        case ModulTypes.DigIn750_408:
        case ModulTypes.DigIn750_416:
        case ModulTypes.DigIn750_424:
          portTypes.Add(PortTypes.DigitalIn);
          portTypes.Add(PortTypes.EStop);
          break;
        case ModulTypes.AnalogOut750_511:
          portTypes.Add(PortTypes.AnalogOut);
          break;
        case ModulTypes.AnalogOut750_562:
        case ModulTypes.AnalogOut750_597:
          portTypes.Add(PortTypes.AnalogOut);
          break;
        case ModulTypes.WagoAnalogIn750_455:
        case ModulTypes.AnalogIn750_468:
        case ModulTypes.AnalogIn750_496:
        case ModulTypes.AnalogIn750_497:
          portTypes.Add(PortTypes.AnalogOut);
          break;

        case ModulTypes.AnalogIn750_450:
        case ModulTypes.AnalogIn750_451:
          portTypes.Add(PortTypes.DigitalIn);
          portTypes.Add(PortTypes.Resistance);
          portTypes.Add(PortTypes.Thermo);
          break;

        case ModulTypes.Combi750_3112:
          portTypes.Add(PortTypes.Resistance);
          portTypes.Add(PortTypes.DigitalIn);
          portTypes.Add(PortTypes.EStop);
          portTypes.Add(PortTypes.DigitalOut);
          portTypes.Add(PortTypes.DigitalOutSecure);
          portTypes.Add(PortTypes.AnalogOut);
          break;
        case ModulTypes.DigInOut750_3151:
        case ModulTypes.DigInOut750_3152:
          portTypes.Add(PortTypes.DigitalIn);
          portTypes.Add(PortTypes.EStop);
          portTypes.Add(PortTypes.DigitalOut);
          portTypes.Add(PortTypes.DigitalOutSecure);
          break;
        case ModulTypes.PwrMeas750_494:
        case ModulTypes.PwrMeas750_495:
          portTypes.Add(PortTypes.CurrentSensorWire);
          break;
        case ModulTypes.Modul750_647:
          portTypes.Add(PortTypes.VoltageSensorWire);
          break;
        case ModulTypes.Modul750_649:
          portTypes.Add(PortTypes.PulseCounter);
          break;
        case ModulTypes.Modul750_3475:
          portTypes.Add(PortTypes.Dimmer);
          break;
        case ModulTypes.Modul750_4041:
          portTypes.Add(PortTypes.OutputGwOut);
          break;

        default:
          break;
      }
      return portTypes;
    }


    /// <summary>
    /// Returns true when the entry is valid and false otherwise. On failure it sets IsError to
    /// visible, but it never hides the marker again on success.
    /// </summary>
    public override bool IsValid(SchemaRss schema, CommunicationInterfaceRSS interfaceRss, List<ModulDummyBase> modulItems)
    {
      // Without an interface, the default interface type is passed on to the address check.
      var complcomDummy = interfaceRss == null ? default(CommunicationInterfaceTypes) : interfaceRss.ComInterface.Type;
      var isError = true;
      
      UInt64 order;
      // The derived order is cast to ushort, so a value above 65535 keeps only its low 16 bits;
      // for example, 65537 becomes 1.
      var valid = ValidateAddress(complcomDummy, Type, DisplayAddress, out order, true);
      if (valid)
        Order = (ushort)order;
      else
      {
        IsError = Visibility.Visible;
        return false;
      }
      // Entries on the same interface with an equal display address. If modulItems contains this
      // entry, it matches itself, so more than one match means a real conflict. The query is
      // deferred and is evaluated again by the foreach.
      var duplicates = from wd in modulItems
                       where wd.ConnectionObject.ComInterface.ID == ConnectionObject.ComInterface.ID 
                       && wd.DisplayAddress.Equals(DisplayAddress)
                       select wd;
      if (duplicates.Count() > 1)
      {
        foreach (var d in duplicates)
          d.IsError = Visibility.Visible;
        isError = false;
        return isError;
      }
      else
      {
        // With no conflict among the listed entries, the schema is checked for another module
        // already using this address on the interface.
        var existingDuplicates = CheckExistingDuplicates(schema,interfaceRss.ComInterface.ID, this);
        if (existingDuplicates)
        {
          IsError = Visibility.Visible;
          isError = false;
        }
      }
      return isError;
    }

    public override string TypeString
    {
      get
      {
        // Prefixes the base type text with the order number for the module type.
        return string.Format("{0} {1}", ModulBase.GetOrderNumber(Type), base.TypeString);
      }
    }
  }
}
