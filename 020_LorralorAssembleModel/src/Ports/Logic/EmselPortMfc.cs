/*
 * Forwards to Current the value of the first input, in index order, whose paired select connector
 * is above 0, so lower indices take priority. Select connectors have IDs from 32 and inputs from
 * 48, both offset by the index. ConnectorValueChanged sends select changes to the index search and
 * passes on value changes only from the active input. Setting ConnectorCount builds the paired
 * arrays and starts a full search from index 0; when no select is set, or the port is disabled,
 * Current holds a null reason instead of a value.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Communication;
using System.IO;

namespace Lorralor.Assemble.Model.Ports.Logic
{
  /// <summary> Verriegelbarer Multiplexer: Ein Eingang aus seiner Eingangsliste funktioniert auf den Ausgang. </summary>
  public class EmselPortMfc : LogicPortBaseMfc, ISerializeMfc
  //****************************************
  {
    #region Serializer
    //*****************

    /// <summary> Connector Id's </summary>
    //-----------
    public enum Connectors : byte
    //^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      /// <summary> </summary>
      Current = 1,
      /// <summary> </summary>
      MultiSelect = 32,
      /// <summary> </summary>
      MultiInputs = 48
    }

    /// <summary> Lese Daten aus Serializer ein </summary>
    //---------------------------------------------
    public void DeSerialize(SerializeMfc serializer, Stream stream)
    //^^^^^^^^^^^^^^^^^^^^
    {
      // Only format version 1 is accepted; at end of stream ReadByte returns -1, which casts to
      // 255 and is rejected as well.
      byte v = (byte)stream.ReadByte();
      if (v == 1)
      {
        base.DeSerialize(serializer, stream);
      }
      else
        throw new NotSupportedException("SerializerVersion: " + v);
    }
    /// <summary> Schreibe Daten in Serializer </summary>
    //---------------------------------------------
    public void Serialize(SerializeMfc serializer, Stream stream)
    //^^^^^^^^^^^^^^^^^^^^
    {
      stream.WriteByte(_SerializerVersion);
      base.Serialize(serializer, stream);
    }

    /// <summary> Diese Funktion wird von TypeManager.Deserializer/Serializer
    /// aufgerufen, um die alte Version von MultiPort , welche mit der
    /// nächsten Version vom TypeManager.Deserializer/Serializer nicht mehr
    /// arbeitet, zu konvertieren </summary>
    //------------------------------------
    public override void SetSerializeCompatiblity(SerializeVersion version)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      base.SetSerializeCompatiblity(version);
      switch (version)
      {
        // V211 and V220 do not know string values, so Current and every input allow only number or
        // boolean, and any string type falls back to number.
        case SerializeVersion.V211:
        case SerializeVersion.V220:
          Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
          if (Current.ValueType == PortConnectorValueTypes.String)
            Current.SetValueTypeAndInitialLimits(PortConnectorValueTypes.Number, true);
          for (int i = 0; i < _multiInputs.Length; i++)
          {
            if (_multiInputs[i] != null)
            {
              _multiInputs[i].AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
              if (_multiInputs[i].ValueType == PortConnectorValueTypes.String)
                _multiInputs[i].SetValueTypeAndInitialLimits(PortConnectorValueTypes.Number, true);
            }
          }
          break;
        // V400 and later versions allow strings on Current and on every input.
        case SerializeVersion.V400:
          Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean, PortConnectorValueTypes.String };
          for (int i = 0; i < _multiInputs.Length; i++)
          {
            if (_multiInputs[i] != null)
              _multiInputs[i].AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean, PortConnectorValueTypes.String };
          }
          break;
        default:
          Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean, PortConnectorValueTypes.String };
          for (int i = 0; i < _multiInputs.Length; i++)
          {
            if (_multiInputs[i] != null)
              _multiInputs[i].AlternateValueTypes=new PortConnectorValueTypes[]{ PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean, PortConnectorValueTypes.String };
          }
          break;
      }
    }
    #endregion Serializer
    const byte _SerializerVersion = 1;

    /// <summary>
    /// int.MaxValue means no input is active; because every real index is smaller, the first select
    /// that becomes set wins.
    /// </summary>
    private int _activeIndex = int.MaxValue;
    /// <summary>
    /// Holds the ConID of the active input, so ConnectorValueChanged can match a value change
    /// without converting between IDs and indices.
    /// </summary>
    private int _activeId = int.MaxValue;
    private PortConnector[] _multiInputs = new PortConnector[0];
    private PortConnector[] _multiSelect = new PortConnector[0];

    //-------------------------------------------------------------------------------
    public EmselPortMfc(FunctionBlockMfc fb, UInt16 iFBAddress): base( fb, iFBAddress, PortTypes.Emsel)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      Current = new PortConnector(this, (byte)Connectors.Current, false, true, PortConnectorValueTypes.Number);
      if (FunctionBlock.Schema.VersionNumber > 10)
        Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean, PortConnectorValueTypes.String };
      else
        Current.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
      Current.SinkConnectionListRequired = true;
      Current.IsImportantForLogic = true;
      ConnectorList.Add(Current);
      ConnectorCountChanged += EmselPort_ConnectorCountChanged;
      // The handler is attached before ConnectorCount is set, so a change event raised by this
      // assignment reaches it and builds the two connectors for the inputs.
      ConnectorCount = 2;
    }

    //-------------------
    public override void Dispose()
    //^^^^^^^^^^^^^^^^^^
    {
      ConnectorCountChanged -= EmselPort_ConnectorCountChanged;
      DisposeConnectors(_multiInputs);
      DisposeConnectors(_multiSelect);
      base.Dispose();
    }
    //-------------------------------------------------------------------------------------
    private void EmselPort_ConnectorCountChanged(object value)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // After the connector arrays are rebuilt, the search starts again from index 0, because the
      // active index may no longer exist.
      ManageMultiPortConnector(ref _multiInputs, ref _multiSelect, createOldPortConnector, createNewPortConnector);
      _computeOutputValue(0);
    }
    //------------------------------------------
    private PortConnector createNewPortConnector(int i)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // Select connector i gets ID 32 + i, so it stays below the input range for as long as i is
      // below 16.
      return new PortConnector(this, (byte)((byte)Connectors.MultiSelect + i), false, false, PortConnectorValueTypes.Boolean) { IsImportantForLogic = true };
    }
    //-------------------------------------------
    private PortConnector createOldPortConnector(int i)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // Input connector i gets ID 48 + i; the ID ranges are what ConnectorValueChanged uses to
      // tell inputs and selects apart.
      var newpc = new PortConnector(this, (byte)((byte)Connectors.MultiInputs + i), true, false, PortConnectorValueTypes.Number);
      if (FunctionBlock.Schema.VersionNumber > 10)
        newpc.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean, PortConnectorValueTypes.String };
      else
        newpc.AlternateValueTypes = new PortConnectorValueTypes[] { PortConnectorValueTypes.Number, PortConnectorValueTypes.Boolean };
      return newpc;
    }
    //----------------------------------------------------------
    public override void ConnectorValueChanged(PortConnector connector)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      PortMonitorEnter();
      try
      {
        base.ConnectorValueChanged(connector);
        if (!FreigabeEuI)
          return;

        // IDs from 48 are inputs and IDs from 32 to 47 are selects; Current, with ID 1, matches
        // neither range.
        if (connector.ConID >= (byte)Connectors.MultiInputs)
        {
          if (connector.ConID == _activeId)
            Current.Value = connector.Value;
        }
        else if (connector.ConID >= (byte)Connectors.MultiSelect)
          _computeOutputValue(connector);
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
    //--------------------
    public override void OnFreigabeChanged()
    //^^^^^^^^^^^^^^^^^^^^
    {
      PortMonitorEnter();
      try
      {
        // Enabling searches again from index 0; disabling sets OutOfOrder on Current.
        if (FreigabeEuI)
          _computeOutputValue(0); // rebuild fromStart
        else
          Current.Value = NullReasons.OutOfOrder;
      }
      finally
      {
        PortMonitorExit();
      }
    }
    //------------------------------------------
    private void _computeOutputValue(PortConnector connector)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // Bit was geändert wurde? Muss es gesetzt werden?
      int index = connector.ConID - (byte)Connectors.MultiSelect;
      // A select that becomes set only takes over when its index is below the active one: with
      // input 1 active, setting select 3 changes nothing, while setting select 0 switches to input
      // 0.
      bool value = connector.Value.HasValueGT0;
      if (value && index < _activeIndex)
        _setActiveIndex(index);
      else
      {
        // Clearing the active select searches upward from the next index; lower selects need no
        // check, since the active index is the lowest set one.
        if (!value && index == _activeIndex)
        {
          index++;
          _computeOutputValue(index);
        }
      }
    }
    //-----------------------------------------
    private void _computeOutputValue(int index)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      // The loop is bounded by the input array but reads from the select array, so both arrays
      // must have the same length.
      for (; index < _multiInputs.Length; index++)
      {
        PortConnector pc = _multiSelect[index];
        if (pc != null && pc.Value != null)
        {
          if (pc.Value.HasValueGT0)
          {
            _setActiveIndex(index);
            return;
          }
        }
      }
      // With no select set, both markers go back to int.MaxValue so that any select set later
      // becomes active.
      _activeId = int.MaxValue;
      _activeIndex = int.MaxValue;

      Current.Value = NullReasons.NotSelected; // Kein Wert selektiert
    }
    //----------------------------------
    private void _setActiveIndex(int index)
    //^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^^
    {
      _activeIndex = index;
      _activeId = _multiInputs[_activeIndex].ConID;
      // The value is copied as soon as the index changes; later changes arrive through
      // ConnectorValueChanged by ID.
      Current.Value = _multiInputs[_activeIndex].Value;
      // The trace shows a 1-based position, so index 0 of 2 inputs appears as "(1/2)".
      if (Trace == true)
        MsgMfc.SendTraceMessage(this, "Value:" + Current.Value.ToString() + " (" + (_activeIndex + 1).ToString() + "/" + _multiInputs.Length.ToString() + ")");
    }
  } // EmselPortMfc
}
