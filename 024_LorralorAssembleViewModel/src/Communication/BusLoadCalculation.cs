/*
 * Estimates how busy one communication interface is and publishes the result as a Status of OK,
 * WARNING or ERROR for data binding. It compares the commands per second that the configured ports
 * request with the commands per second that the baud rate, sleep time and timeouts allow. The
 * constructor loads the interface parameters through SetInterfaceDefaults. Each UpdateStatus call
 * reloads them and, for interface types that can carry traffic, recomputes every figure in
 * UpdateCommunicationInterfaceStatus. Modules of type Bert or Bert_BiDirectional are counted in a
 * separate set of figures with their own baud rate, and results are announced together through
 * PropertyChanged at the end of each calculation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lorralor.Core.Logging;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.ViewModel.Ports;
using Lorralor.Assemble.ViewModel.Ports.Extensions;

namespace Lorralor.Assemble.ViewModel.Communication
{
    /// <summary>
    /// Holds one interface and recalculates only on demand, so every figure stays as it was until
    /// UpdateStatus is called again.
    /// </summary>
    public class BusLoadCalculation : INotifyPropertyChanged
    {
    	/// <summary>
    	/// Both are zeroed at the start of every calculation and set to 3 and 26 only when the
    	/// interface has at least one Bert or Bert_BiDirectional module.
    	/// </summary>
    	private double separator_bert;
    	private double row_bert;
        private Model.Communication.Interfaces.CommunicationInterface ci;
        private CommunicationInterfaceBusLoad status;
        /// <summary>
        /// Requested commands per second, summed over all non-Bert ports; the _bert counterparts
        /// hold the same kind of figure for Bert modules only.
        /// </summary>
        private double commandCountPerSecond;
        private double command_count_per_second_bert;
        private int baudRate;
        /// <summary>
        /// Assigned only for CI_Analog; for any other type it keeps its earlier value.
        /// </summary>
        private int baud_rate_bert;
        private int sleepTime;
        private int timeoutRead;
        private int timeoutWrite;
        private int maxCommandCountPerSecond;
        private int max_command_count_per_second_bert;
        private int maxCommandCountPerSecondWithTimeout;
        private double commandDuration;
        private double command_duration_bert;
        private double commandDurationTimeout;
        private double busLoadOptimal;
        private double bus_load_optimal_bert;
        private double busLoadWithTimeouts;
        private bool showPopup;
        /// <summary>
        /// Loads baud rate, sleep time and timeouts at once, so ci must not be null when passed in;
        /// the load figures stay at zero until UpdateStatus runs.
        /// </summary>
        public BusLoadCalculation(CommunicationInterface ci)
        {
            this.ci = ci;
            SetInterfaceDefaults();
        }


    	/// <summary>
    	/// Settable from outside without a notification, but each calculation overwrites it.
    	/// </summary>
    	public double SeperatorBert
    	{
    		get {
    			return separator_bert;
    		}
    		set {
    			this.separator_bert = value;
    		}
    	}
    	
    	public double RowBert
    	{
    		get {
    			return row_bert;
    		}
    		set {
    			this.row_bert = value;
    		}
    	}
    	
        public CommunicationInterface CI
        {
            get { return ci; }
        }
        /// <summary>
        /// The only result property whose setter raises PropertyChanged itself, so bindings see it
        /// change as soon as the calculation assigns it.
        /// </summary>
        public CommunicationInterfaceBusLoad Status
        {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
        /// <summary>
        /// Lists the 13 interface types whose load is computed; UpdateStatus skips the calculation
        /// and the ShowPopup setter ignores changes for any other type.
        /// </summary>
        bool InterfaceCanHaveTraffic()
        {
            switch (ci.Type)
            {
                case CommunicationInterfaceTypes.CI_Analog:
                case CommunicationInterfaceTypes.CI_Ethernet:
                case CommunicationInterfaceTypes.CI_ModbusTCPIP:
                case CommunicationInterfaceTypes.CI_Bacnet:
                case CommunicationInterfaceTypes.CI_MQTT:
                case CommunicationInterfaceTypes.CI_PLC:
                case CommunicationInterfaceTypes.CI_Serial:
                case CommunicationInterfaceTypes.CI_ModbusRTUMaster:
                case CommunicationInterfaceTypes.CI_ModbusRTUSlave:
                case CommunicationInterfaceTypes.CI_iFoxOpc:
                case CommunicationInterfaceTypes.CI_BMeM:
                case CommunicationInterfaceTypes.CI_MQTT_Server:
                case CommunicationInterfaceTypes.NoToken_SubInterface:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Fills BaudRate, TimeoutRead, TimeoutWrite and SleepTime per interface type, either as
        /// fixed values or read from the interface settings; a type without a case leaves all of
        /// them unchanged, and CI_MQTT_Server leaves BaudRate unchanged.
        /// </summary>
        void SetInterfaceDefaults()
        {
            switch (ci.Type)
            {
                case CommunicationInterfaceTypes.CI_Analog:
                    // CI_Analog is the only type that also sets BaudRateBert, which drives the
                    // separate Bert duration and capacity.
                    BaudRate = 9600;
                    BaudRateBert = 115200;
                    TimeoutRead = 50;
                    TimeoutWrite = 50;
                    SleepTime = 1;
                    break;
                case CommunicationInterfaceTypes.CI_ModbusRTUMaster:
                case CommunicationInterfaceTypes.CI_ModbusRTUSlave:
                case CommunicationInterfaceTypes.CI_Serial:
                case CommunicationInterfaceTypes.NoToken_SubInterface:
                    // These types take all four values from the stored settings, so a changed
                    // setting shows up at the next UpdateStatus.
                    BaudRate = ci.GetIntSetting(InterfaceSettingIndex.IS_BaudRate);
                    TimeoutRead = ci.GetIntSetting(InterfaceSettingIndex.IS_TimeoutRead);
                    TimeoutWrite = ci.GetIntSetting(InterfaceSettingIndex.IS_TimeoutWrite);
                    SleepTime = ci.GetIntSetting(InterfaceSettingIndex.IS_SleepTime);
                    break;
                case CommunicationInterfaceTypes.CI_Ethernet:
                case CommunicationInterfaceTypes.CI_ModbusTCPIP:
                    // 10 * 1024 * 1024 = 10,485,760 bit/s; with 160 bit times and no sleep a
                    // command takes about 0.015 ms, a capacity of roughly 65,536 commands per
                    // second.
                    BaudRate = 10 * 1024 * 1024;
                    TimeoutRead = ci.GetIntSetting(InterfaceSettingIndex.IS_TimeoutRead);
                    TimeoutWrite = ci.GetIntSetting(InterfaceSettingIndex.IS_TimeoutWrite);
                    SleepTime = 0;
                    break;
                case CommunicationInterfaceTypes.CI_Bacnet:
                    BaudRate = 9600;
                    TimeoutRead = 20;
                    TimeoutWrite = 20;
                    SleepTime = 0;
                    break;
                case CommunicationInterfaceTypes.CI_MQTT:
                case CommunicationInterfaceTypes.CI_PLC:
                    // At 1200 bit/s one command takes 1000 / 1200 * 160 ≈ 133.33 ms, a capacity of
                    // 7 commands per second, and zero timeouts make the timeout-adjusted figure
                    // the same.
                    BaudRate = 1200;
                    TimeoutRead = 0;
                    TimeoutWrite = 0;
                    SleepTime = 0;
                    break;
                case CommunicationInterfaceTypes.CI_iFoxOpc:
                    BaudRate = ci.GetIntSetting(InterfaceSettingIndex.IS_BaudRate);
                    TimeoutRead = ci.GetIntSetting(InterfaceSettingIndex.IS_TimeoutRead);
                    TimeoutWrite = ci.GetIntSetting(InterfaceSettingIndex.IS_TimeoutWrite);
                    SleepTime = ci.GetIntSetting(InterfaceSettingIndex.IS_SleepTime);
                    break;
                case CommunicationInterfaceTypes.CI_BMeM:
                    BaudRate = 115200;
                    TimeoutRead = ci.GetIntSetting(InterfaceSettingIndex.IS_TimeoutRead);
                    TimeoutWrite = ci.GetIntSetting(InterfaceSettingIndex.IS_TimeoutWrite);
                    SleepTime = 0;
                    break;
                case CommunicationInterfaceTypes.CI_MQTT_Server:
                    TimeoutRead = ci.GetIntSetting(InterfaceSettingIndex.IS_TimeoutRead);
                    TimeoutWrite = ci.GetIntSetting(InterfaceSettingIndex.IS_TimeoutWrite);
                    SleepTime = 0;
                    break;
            }
        }
        /// <summary>
        /// Reloads the parameters so setting changes are picked up, then recomputes. An exception
        /// from the settings lookup, the schema cast or a port configuration is logged and
        /// swallowed, leaving whatever figures and Status were already assigned in place.
        /// </summary>
        public void UpdateStatus()
        {
            try
            {
                if (InterfaceCanHaveTraffic()) 
                {
                	// Must run before the calculation because the duration formulas read BaudRate,
                	// SleepTime and the timeouts.
                	SetInterfaceDefaults();
                    UpdateCommunicationInterfaceStatus();
                }
            }
            catch (Exception err)
            {
                Log.Error("Update network interface usage",err);
            }
        }
        /// <summary>
        /// Derives per-command duration and capacity from the interface parameters and sums the
        /// command rates requested by every port of every module. It then turns the ratio into
        /// percentages and sets Status. Order matters: capacities are computed from unrounded
        /// durations before the durations are rounded for display.
        /// </summary>
        private void UpdateCommunicationInterfaceStatus()
        {
            // Reset so an interface that no longer has Bert modules does not keep the Bert values
            // from an earlier run.
            SeperatorBert = 0.0;
            RowBert = 0;

            // One command is counted as 160 bit times in milliseconds plus SleepTime; at 9600
            // bit/s with SleepTime 1 this is 1000 / 9600 * 160 + 1 ≈ 17.67 ms.
            commandDuration = 1000.0 / BaudRate * 8*20 + SleepTime;
            // Equals commandDuration plus one tenth of the mean of read and write timeout, and the
            // mean uses integer division, so 50 and 51 ms give 50. With 17.67 ms and both timeouts
            // at 50 this is 17.67 + 5 = 22.67 ms.
            commandDurationTimeout = (commandDuration * 10.0 + (this.TimeoutRead + this.TimeoutWrite) / 2) / 10.0;
            command_duration_bert = 1000.0 / BaudRateBert * 8 * 20 + SleepTime;

            // The casts truncate: 1000 / 17.67 ≈ 56.6 gives 56 and 1000 / 22.67 ≈ 44.1 gives 44;
            // at 115200 bit/s with SleepTime 1 the Bert capacity is 1000 / 2.39 ≈ 418.
            maxCommandCountPerSecond = (int)(1000.0 / commandDuration);
            maxCommandCountPerSecondWithTimeout = (int)(1000.0 / commandDurationTimeout);
            max_command_count_per_second_bert = (int)(1000.0 / command_duration_bert);

            // Rates accumulate from zero on every run, so both must be cleared before the module
            // loop.
            CommandCountPerSecond = 0.0;
            command_count_per_second_bert = 0;

            List<Modules.ModulBase> modules;
            // Scales GetValueInterval to milliseconds. With 1000 an interval of 2 becomes 2000 ms
            // and contributes 1000 / 2000 = 0.5 commands per second; with 1 the interval is taken
            // as milliseconds, so 500 contributes 2.
            uint msPerSeconds = GetCommandExecutionPerCalculatedSecond();
            // Requires ci.Schema to be a Connect.SchemaRss, because the cast throws otherwise.
            // With no modules the rates stay zero and the capacities are not scaled.
            modules = ((Connect.SchemaRss)ci.Schema).GetModulesForInterface(ci.ID);
            if (modules != null && modules.Count > 0)
            {
                ModbusPortMfc modbusPortMfc;
                bool isMultiReadMode;
                BacnetPortMfc bacnetPortMfc;

                foreach (Modules.ModulBase modulBase in modules)
                {
                    // Ports of Bert modules count only toward the Bert rate, and the continue
                    // keeps them out of CommandCountPerSecond.
                    if(modulBase.ModulType == Model.Modules.ModulTypes.Bert || modulBase.ModulType == Model.Modules.ModulTypes.Bert_BiDirectional)
                    {
                    	SeperatorBert = 3;
						RowBert = 26;
                        foreach (BasicPortBase port in modulBase.PortListRss.Values)
                        {
                            if(port != null && port.GetValueInterval > 0)
                            {
                            	command_count_per_second_bert += (1000.0 / (port.GetValueInterval * msPerSeconds));
                            }
                        }
                        continue;
                    }
                    foreach (BasicPortBase port in modulBase.PortListRss.Values)
                    {
                        if (port != null)
                        {
                            if (port is ModbusPort)
                            {
                                modbusPortMfc = (ModbusPortMfc)port.PortMfc;
                                isMultiReadMode = false;
                                // Items from a MultiReadBegin item up to the item before its
                                // MultiReadEnd are skipped, and the end item is evaluated, so a
                                // block of several reads counts as one command. An item carrying
                                // both flags is counted.
                                foreach (Model.Ports.Extensions.ModbusPortConfigItem item in modbusPortMfc.ModbusConfig.Items)
                                {
                                    if (item.MultiReadBegin) { isMultiReadMode = true; }
                                    if (item.MultiReadEnd) { isMultiReadMode = false; }
                                    if (!isMultiReadMode)
                                    {
                                        if (item.FunctionRead != Model.Communication.Modbus.ReadFunctions.None && port.GetValueInterval > 0)
                                        {
                                            // Each counted item with a read function adds one read
                                            // per interval, and each with a write function adds
                                            // one write per HeartBeat, so HeartBeat 5 adds 1000 /
                                            // 5000 = 0.2 commands per second.
                                            CommandCountPerSecond += (1000.0 / (port.GetValueInterval * msPerSeconds));
                                        } 
                                        if (item.FunctionWrite != Model.Communication.Modbus.WriteFunctions.None && modbusPortMfc.HeartBeat > 0)
                                        {
                                            CommandCountPerSecond += (1000.0 / (modbusPortMfc.HeartBeat * 1000));
                                        }
                                    }
                                }
                            }
                            else if (port is BacnetPort)
                            {
                                bacnetPortMfc = (BacnetPortMfc)port.PortMfc;
                                foreach (Model.Ports.Extensions.BacnetPortConfigItem item in bacnetPortMfc.Config.Items)
                                {
                                    // BACnet items are counted one by one with no grouping: inputs
                                    // at the scaled value interval, outputs at the heartbeat rate.
                                    if (item.IsInput && port.GetValueInterval > 0)
                                    {
                                        CommandCountPerSecond += (1000.0 / (port.GetValueInterval * msPerSeconds));
                                    }
                                    if (item.IsOutput && bacnetPortMfc.HeartBeat > 0)
                                    {
                                        CommandCountPerSecond += (1000.0 / (bacnetPortMfc.HeartBeat * 1000));
                                    }
                                }
                            }
                            else if (port.GetValueInterval > 0)
                            {
                                // Output ports use the interval unscaled, as milliseconds, so an
                                // interval of 250 adds 4 commands per second whatever msPerSeconds
                                // is.
                                if (port.PortMfc.PortType == Model.Ports.PortTypes.PT_Output)
                                {
                                    CommandCountPerSecond += (1000.0 / (port.GetValueInterval));
                                }
                                else if (port.PortMfc.PortType != Model.Ports.PortTypes.PT_BcnetDevice && port.PortMfc.PortType != Model.Ports.PortTypes.PT_Group)
                                {
                                    CommandCountPerSecond += (1000.0 / (port.GetValueInterval * msPerSeconds));
                                }
                            }
                        }
                    }
                }

                // An RTU slave's capacity is multiplied by the number of modules, so three modules
                // with a capacity of 56 give 168.
                if (ci.Type == CommunicationInterfaceTypes.CI_ModbusRTUSlave)
                {
                    MaxCommandCountPerSecond *= modules.Count;
                    MaxCommandCountPerSecondWithTimeout *= modules.Count;
                }
            }

            // Percent of capacity, rounded by Math.Round's default midpoint-to-even rule; 30
            // requested against 56 possible gives 53.57, shown as 54.
            BusLoadOptimal = Math.Round(100.0 * CommandCountPerSecond / MaxCommandCountPerSecond);
            BusLoadWithTimeouts = Math.Round(100.0 * CommandCountPerSecond / MaxCommandCountPerSecondWithTimeout);
            bus_load_optimal_bert = Math.Round(100.0 * command_count_per_second_bert / max_command_count_per_second_bert);

            // Rounded to two decimals for display only, after the capacities and percentages were
            // derived from the exact values.
            CommandDuration = Math.Round(CommandDuration, 2);
            CommandDurationTimeout = Math.Round(CommandDurationTimeout, 2);
            CommandDurationBert = Math.Round(command_duration_bert, 2);
            CommandCountPerSecond = Math.Round(CommandCountPerSecond, 2);
            CommandCountPerSecondBert = Math.Round(command_count_per_second_bert, 2);

            // Exceeding capacity without timeouts is an ERROR, and for CI_Analog the Bert load
            // counts as well. Only when both are within 100 is the timeout-adjusted load checked:
            // above 100 gives WARNING, otherwise OK. Exactly 100 still counts as within capacity.
            bool value8 = BusLoadOptimal > 100;
            if(ci.Type == CommunicationInterfaceTypes.CI_Analog)
            {
            	value8 |= bus_load_optimal_bert > 100;
            }
            if (value8)
            {
                Status = CommunicationInterfaceBusLoad.ERROR;
            }
            else
            {
                if (BusLoadWithTimeouts > 100)
                {
                    Status = CommunicationInterfaceBusLoad.WARNING;
                }
                else
                {
                    Status = CommunicationInterfaceBusLoad.OK;
                }
            }

            // The result properties have private setters that raise nothing, so bindings are
            // refreshed here in one batch after Status has already been raised.
            OnPropertyChanged("CommandDuration");
            OnPropertyChanged("CommandDurationTimeout");
            OnPropertyChanged("CommandDurationBert");
            OnPropertyChanged("MaxCommandCountPerSecond");
            OnPropertyChanged("MaxCommandCountPerSecondBert");
            OnPropertyChanged("MaxCommandCountPerSecondWithTimeout");
            OnPropertyChanged("CommandCountPerSecond");
            OnPropertyChanged("CommandCountPerSecondBert");
            OnPropertyChanged("BusLoadOptimal");
            OnPropertyChanged("BusLoadOptimalBert");
            OnPropertyChanged("BusLoadWithTimeouts");
        }
        /// <summary>
        /// Returns the multiplier that turns a port's GetValueInterval into milliseconds for the
        /// rate formula; most types use 1000.
        /// </summary>
        uint GetCommandExecutionPerCalculatedSecond()
        {
            switch (ci.Type)
            {
                case CommunicationInterfaceTypes.CI_Analog:
                case CommunicationInterfaceTypes.CI_ModbusRTUMaster:
                case CommunicationInterfaceTypes.CI_Ethernet:
                case CommunicationInterfaceTypes.CI_MQTT:
                case CommunicationInterfaceTypes.CI_PLC:
                case CommunicationInterfaceTypes.CI_iFoxOpc:
                    return 1000;
                case CommunicationInterfaceTypes.NoToken_SubInterface:
                    return 1000;
                case CommunicationInterfaceTypes.CI_ModbusTCPIP:
                case CommunicationInterfaceTypes.CI_Bacnet:
                    // Schemas below version 19 use 1000 and later ones use 1, so the same interval
                    // value yields rates a thousand times apart depending on schema version.
                    if (ci.Schema.VersionNumber < 19) { return 1000; } else { return 1; }
                case CommunicationInterfaceTypes.CI_Time:
                    return 3600 * 1000;
                default:
                    return 1000;
            }
        }


        /// <summary>
        /// These result properties are written only by the calculation and raise no notification
        /// themselves; UpdateCommunicationInterfaceStatus announces them at its end.
        /// </summary>
        public double CommandCountPerSecond
        {
            get { return commandCountPerSecond; }
            private set
            {
                commandCountPerSecond = value;
            }
        }
        public double CommandCountPerSecondBert
        {
            get { return command_count_per_second_bert; }
            private set
            {
                command_count_per_second_bert = value;
            }
        }
        /// <summary>
        /// Written by SetInterfaceDefaults and read by the duration formulas of the next
        /// calculation.
        /// </summary>
        public int BaudRate
        {
            get { return baudRate; }
            private set
            {
                baudRate = value;
            }
        }
        public int BaudRateBert
        {
            get { return baud_rate_bert; }
            private set
            {
                baud_rate_bert = value;
            }
        }

        public int SleepTime
        {
            get { return sleepTime; }
            private set
            {
                sleepTime = value;
            }
        }

        public int TimeoutRead
        {
            get { return timeoutRead; }
            private set
            {
                timeoutRead = value;
            }
        }

        public int TimeoutWrite
        {
            get { return timeoutWrite; }
            private set
            {
                timeoutWrite = value;
            }
        }

        public int MaxCommandCountPerSecond
        {
            get { return maxCommandCountPerSecond; }
            private set
            {
                maxCommandCountPerSecond = value;
            }
        }
        public int MaxCommandCountPerSecondBert
        {
            get { return max_command_count_per_second_bert; }
            private set
            {
                max_command_count_per_second_bert = value;
            }
        }

        public int MaxCommandCountPerSecondWithTimeout
        {
            get { return maxCommandCountPerSecondWithTimeout; }
            private set
            {
                maxCommandCountPerSecondWithTimeout = value;
            }
        }

        public double CommandDuration
        {
            get { return commandDuration; }
            private set
            {
                commandDuration = value;
            }
        }

        public double CommandDurationBert
        {
            get { return command_duration_bert; }
            private set
            {
                command_duration_bert = value;
            }
        }

        public double CommandDurationTimeout
        {
            get { return commandDurationTimeout; }
            private set
            {
                commandDurationTimeout = value;
            }
        }

        public double BusLoadOptimal
        {
            get { return busLoadOptimal; }
            private set
            {
                busLoadOptimal = value;
            }
        }
        public double BusLoadOptimalBert
        {
            get { return bus_load_optimal_bert; }
            private set
            {
                bus_load_optimal_bert = value;
            }
        }

        public double BusLoadWithTimeouts
        {
            get { return busLoadWithTimeouts; }
            private set
            {
                busLoadWithTimeouts = value;
            }
        }

        /// <summary>
        /// Changes are dropped for interface types without traffic, and no PropertyChanged is
        /// raised then.
        /// </summary>
        public bool ShowPopup
        {
            get { return showPopup; }
            set
            {
                if(!InterfaceCanHaveTraffic())
                {
                    return;
                }
                showPopup = value;
                OnPropertyChanged("ShowPopup");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
