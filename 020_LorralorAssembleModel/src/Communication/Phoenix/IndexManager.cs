/*
 * Assigns Modbus register numbers to the ports of a module list and records each assignment as a
 * text line in Cache. GenerateIndexes clears Cache and the running index. AssignChannelToPorts
 * then sorts the modules by address in place and walks them in that order. Each module's ports get
 * registers from the running index, which then advances by the number of registers that module
 * type occupies. CreateModbusPortItem builds each port's config item and derives the Wago input
 * and output registers by fixed offsets.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Core.Logging;

namespace Lorralor.Assemble.Model.Communication.Phoenix
{
    /// <summary>
    /// Verwaltet die IndexZuordnung der einzelnen Modulen zu den verschiedenen Funktionsblöcken
    /// </summary>
    public class IndexManager
    {
        /// <summary>
        /// Stellt den Cache dar, wo die einzelnen Einträge gespeichert werden
        /// </summary>
        public List<String> Cache = new List<String>();

        /// <summary>
        /// Running register index. It restarts at 0 on each generation and grows by each module's
        /// register count, so a module's base register is the sum of the counts of the non-skipped
        /// modules sorted before it.
        /// </summary>
        private UInt16 _iEachInputIndex = 0; //ist bei PLCNEXT gleich dem EachOutputIndex

        // Das höchste Input-Index wird bei der Zuordnung benötigt
        public Int32 MaxInputIndex;
        // Das höchste Output-Index wird bei der Zuordnung benötigt
        public Int32 MaxOutputIndex;

        /// <summary>
        /// Collects each distinct Address in first-seen order; a linear Contains check drops
        /// repeats, so addresses 5, 3, 5 yield 5, 3.
        /// </summary>
        private List<UInt64> GetUniqueAdresses(List<AnyModulMfc> alle)
        {
            var uniqueAdresses = new List<UInt64>();
            foreach (var modul in alle)
            {
                if (uniqueAdresses.Contains(modul.Address) == false)
                    uniqueAdresses.Add(modul.Address);
            }
            return uniqueAdresses;
        }

        /// <summary>
        /// Generiert Indexen anhand der Anzahl der Ausgängen (Output) und ordnet tatsächlich alle Ports / Kanäle zu den Dummy-Ports
        /// Sortiertung !!
        /// </summary>
        public void GenerateIndexes(List<AnyModulMfc> modules)
        {
            // Any exception is logged and swallowed. Cache then holds only the lines written
            // before the failure, and MaxInputIndex and MaxOutputIndex keep their previous values.
            try
            {
                this.Cache.Clear();
                this._iEachInputIndex = 0;
                AssignChannelToPorts(modules);
                // Both maxima take the final running index, which is the total number of registers
                // used; modules with counts 1, 3 and 10 give 14 for each.
                this.MaxInputIndex = this._iEachInputIndex;
                this.MaxOutputIndex = this._iEachInputIndex;
            }
            catch (Exception ex)
            {
                Log.Error("GenerateIndexes failed! ", ex);
            }
        }

        /// <summary>
        /// zum Sortieren
        /// </summary>
        public int CompareModulAdress(AnyModulMfc x, AnyModulMfc y)
        {
            // Orders modules ascending by Address, for the List.Sort call in AssignChannelToPorts.
            return x.Address.CompareTo(y.Address);
        }

        /// <summary>
        /// Ordnet tatsächlich alle Kanaele den Ports zu.
        /// Sortiertung !!
        /// </summary>
        private void AssignChannelToPorts(List<AnyModulMfc> modules)
        {
            UInt16
                regCount = 1,
                regType = 1;
            Boolean isAnalogical = false;
            //
            // Sortiertung !!
            modules.Sort(CompareModulAdress);
            // The caller's list has been sorted in place just before this loop, so the caller sees
            // it reordered by address afterwards.
            foreach (var modul in modules)
            {
                // Each module starts with one register of data type 1 and digital addressing. The
                // else-if chain below overrides this and the first match wins, so an
                // analog-flagged Wago module gets the analog count, not ten.
                regCount = 1;
                regType = 1;
                isAnalogical = false;

                if (modul.ModulType == FutureTypes.EL9505)
                {
                    // EL9505 takes three registers of data type 2, which CreateModbusPortItem maps
                    // to Float.
                    regCount = 3;
                    regType = 2;
                }
                else if (modul.Options.HasFlag(ModulSettings.IsAnalog) || modul.Options.HasFlag(ModulSettings.IsRTD))
                {
                    // Analog and RTD modules take one register per pin, and each port sits at its
                    // MAddress within that block. EL3052 is fixed at two registers whatever its
                    // pin count.
                    regCount = (UInt16)(modul.PinCount);
                    isAnalogical = true;
                    if (modul.ModulType == FutureTypes.EL3052)
                    {
                        regCount = 2;
                    }
                }
                else if (modul.ModulType == FutureTypes.WagoCoupler || modul.ModulType == FutureTypes.WagoItemFF)
                {
                    // Wago coupler and item modules occupy ten registers.
                    regCount = 10;
                }
                else if (modul.ModulType == FutureTypes.EL6752)
                {
                    // EL6752 modules are skipped entirely: their ports get no config and no Cache
                    // line, and the running index does not advance.
                    continue;
                }

                foreach (PortBaseMfc port in modul.PortListMfc.Values)
                {
                    var portBase = port as BasicPortBaseMfc;
                    // Ports that are not BasicPortBaseMfc get no register and no Cache line.
                    if (portBase == null)
                        continue;

                    ModbusPortConfigItem modbusItem = null;

                    // Digital modules give every port the same base register; analog modules
                    // offset each port by its MAddress.
                    if (isAnalogical)
                    {
                        // In EL3052, AI010V or AI420mA ports use offset MAddress - 1 and other
                        // ports use MAddress - 3. With base 10, a voltage port at MAddress 2 gets
                        // 11, and another port at MAddress 4 also gets 11.
                        if (modul.ModulType == FutureTypes.EL3052)
                        {
                            if ((portBase.AssignablePortType.HasFlag(AssignablePortTypes.AI010V) == true) ||
                                  (portBase.AssignablePortType.HasFlag(AssignablePortTypes.AI420mA) == true))
                            {
                                modbusItem = CreateModbusPortItem(dataType: regType,
                                                                  registerId: (UInt16)(this._iEachInputIndex + (portBase.MAddress - 1)));
                            }
                            else
                                modbusItem = CreateModbusPortItem(dataType: regType,
                                                                  registerId: (UInt16)(this._iEachInputIndex + (portBase.MAddress - 1 - 2)));
                        }
                        else
                        {
                            // For other analog modules the register is base + MAddress - 1, so
                            // MAddress 1 maps to the module's first register.
                            modbusItem = CreateModbusPortItem(dataType: regType,
                                                              registerId: (UInt16)(this._iEachInputIndex + (portBase.MAddress - 1)));
                        }
                    }
                    else
                        modbusItem = CreateModbusPortItem(dataType: regType,
                                                          registerId: this._iEachInputIndex);

                    // TempMAddress is set only for the listed module types; for any other type it
                    // keeps its previous value.
                    switch (modul.ModulType)
                    {
                        case FutureTypes.EL4002:
                        case FutureTypes.EL4102:
                        case FutureTypes.EL4132:
                        case FutureTypes.EL4134:
                            {
                                portBase.TempMAddress = portBase.MAddress;
                                break;
                            }
                        // Bei der EL2634 hat der Port ev. zusätzlichen Kanal abhängig von den Optionen
                        // Dieser muss in den TempMAddress gesteckt werden
                        case FutureTypes.EL2634_Relay:
                            {
                                portBase.TempMAddress = portBase.MAddress;
                                break;
                            }
                        case FutureTypes.EL3068:
                            {
                                portBase.TempMAddress = portBase.MAddress;
                                break;
                            }
                        case FutureTypes.WagoElementFF:
                            {
                                portBase.TempMAddress = portBase.MAddress;
                                // WagoElementFF ports above 16 move to the next register. MAddress
                                // 20 gets TempMAddress 4, and with base 7 the RegisterID, Wago
                                // input and Wago output become 8, 8008 and 9008.
                                if (portBase.MAddress > 16)
                                {
                                    portBase.TempMAddress = (UInt16)(portBase.MAddress - 16);
                                    modbusItem.RegisterID += 1;
                                    modbusItem.RegisterIDWagoInput += 1;
                                    modbusItem.RegisterIDWagoOutput += 1;
                                }
                                break;
                            }
                        case FutureTypes.WagoItemFF:
                        case FutureTypes.WagoCoupler:
                        case FutureTypes.EL6751:
                            {
                                portBase.TempMAddress = portBase.MAddress;
                                break;
                            }
                    }
                    modbusItem.Name = portBase.Name;

                    IModbusPortConfig iModbusPort = port as IModbusPortConfig;

                    // For Wago item, coupler and EL6751 modules, the port's existing config items
                    // are kept; only their Wago input and output registers are overwritten, and
                    // null entries are skipped.
                    if (modul.ModulType == FutureTypes.WagoItemFF ||
                        modul.ModulType == FutureTypes.WagoCoupler ||
                        modul.ModulType == FutureTypes.EL6751)
                    {
                        //Multiple IO: repräsentiert sich in 10 Registern (auch FF)
                        for (int i = 0; i < iModbusPort.ModbusConfig.Items.Length; i++)
                        {
                            //
                            // Tabelle kann im Nachhinein gefüllt werden.
                            if (iModbusPort.ModbusConfig.Items[i] != null)
                            {
                                iModbusPort.ModbusConfig.Items[i].RegisterIDWagoInput = modbusItem.RegisterIDWagoInput;
                                iModbusPort.ModbusConfig.Items[i].RegisterIDWagoOutput = modbusItem.RegisterIDWagoOutput;
                            }
                        }
                    }
                    else
                    {
                        //! 1.Modulen nur 1 Port
                        //! Auskopplungen: Hat mind. 1 Port
                        //! 
                        iModbusPort.ModbusConfig.Create(1);
                        // Every other module has its port config replaced by this single fresh
                        // item. In both branches the Cache line that follows has the form ID,Name,
                        // ModulAssignment, WagoInput,WagoOutput.
                        iModbusPort.ModbusConfig.Items[0] = modbusItem;
                    }

                    //
                    this.Cache.Add(modul.ID +
                                    "," +
                                    portBase.Name + ", " +
                                    portBase.ModulAssignment + ", " +
                                    modbusItem.RegisterIDWagoInput +
                                    "," + //Modbus Register IW
                                    modbusItem.RegisterIDWagoOutput); //Modbus Register MW


                }
                // The index advances after the module's ports are handled, even when there are
                // none, so a module without ports still reserves its registers.
                this._iEachInputIndex += regCount; //Index erhöhen
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="dataType">type of data</param>
        /// <param name="registerId">ID</param>
        /// <returns></returns>
        private ModbusPortConfigItem CreateModbusPortItem(Int32 dataType, UInt16 registerId)
        {
            // The Wago registers are fixed offsets of the register ID: registerId 12 gives input
            // 8012 and output 9012.
            ModbusPortConfigItem mpi = new ModbusPortConfigItem();
            mpi.Max = 65555;
            mpi.RegisterID = registerId;
            mpi.RegisterIDWagoInput = (UInt16)(registerId + 8000);
            mpi.RegisterIDWagoOutput = (UInt16)(registerId + 9000);

            // A dataType of 1, or any unlisted value, maps to Register; 2 maps to Float and 4 to
            // Float64. AssignChannelToPorts only passes 1 or 2.
            switch (dataType)
            {
                case 1:
                    mpi.DataType = Modbus.DataTypes.Register;
                    break;
                case 2:
                    mpi.DataType = Modbus.DataTypes.Float;
                    break;
                case 4:
                    mpi.DataType = Modbus.DataTypes.Float64;
                    break;
                default:
                    mpi.DataType = Modbus.DataTypes.Register;
                    break;
            }
            // Every item reads with function 3 and writes with function 6, whatever its data type.
            mpi.FunctionRead = Modbus.ReadFunctions.F3_Read_Holding_Registers;
            mpi.FunctionWrite = Modbus.WriteFunctions.F6_Write_Single_Register;

            return mpi;
        }
    }
}
