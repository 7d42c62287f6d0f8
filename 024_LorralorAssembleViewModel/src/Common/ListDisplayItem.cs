using System.ComponentModel;

namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// One row of the list windows (constant values, hardware assignment, order list, used on
    /// visualization, mode changeable): the block and port it stands for and the values shown.
    /// Setting a value marks the row Changed (GroupingDataProvider clears it once a row is made).
    /// </summary>
    public class ListDisplayItem : INotifyPropertyChanged
    {
        private string value, message, abfrageInterval, absLaufzeit, absStehzeit, netHost, netPort, netRcvPort, registerID;
        private int statisticInterval;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool Changed { get; set; }

        // the block, port and connector
        public string FB { get; set; }
        public string FBID { get; set; }
        public ushort FBAddress { get; set; }
        public string Port { get; set; }
        public string Connector { get; set; }
        public byte ConId { get; set; }
        public string ConfigType { get; set; }
        public string Modus { get; set; }
        public bool IsExternChangeable { get; set; }
        public string Kalibrierung { get; set; }
        public string AlarmMax { get; set; }
        public string AlarmMin { get; set; }
        public string DecimalPlaces { get; set; }
        public string Min { get; set; }
        public string Max { get; set; }
        public string ObjectID { get; set; }
        public string ObjectType { get; set; }

        // the hardware it is on
        public string Interface { get; set; }
        public ushort InterfaceID { get; set; }
        public string Modul { get; set; }
        public string ModulType { get; set; }
        public ulong ModulID { get; set; }
        public string ModulAddress { get; set; }
        public string Pin { get; set; }

        // order list and visualization rows
        public string Position { get; set; }
        public string Name { get; set; }
        public string OrderNumber { get; set; }
        public string View { get; set; }
        public int Count { get; set; }

        // the values the lists let the user change
        public string Value { get { return value; } set { Set(ref this.value, value, "Value"); } }
        public string Message { get { return message; } set { Set(ref message, value, "Message"); } }
        public string AbfrageInterval { get { return abfrageInterval; } set { Set(ref abfrageInterval, value, "AbfrageInterval"); } }
        public string ABSLaufzeit { get { return absLaufzeit; } set { Set(ref absLaufzeit, value, "ABSLaufzeit"); } }
        public string ABSStehzeit { get { return absStehzeit; } set { Set(ref absStehzeit, value, "ABSStehzeit"); } }
        public string NetHost { get { return netHost; } set { Set(ref netHost, value, "NetHost"); } }
        public string NetPort { get { return netPort; } set { Set(ref netPort, value, "NetPort"); } }
        public string NetRcvPort { get { return netRcvPort; } set { Set(ref netRcvPort, value, "NetRcvPort"); } }
        public string RegisterID { get { return registerID; } set { Set(ref registerID, value, "RegisterID"); } }
        public int StatisticInterval { get { return statisticInterval; } set { Set(ref statisticInterval, value, "StatisticInterval"); } }

        private void Set<T>(ref T field, T newValue, string propertyName)
        {
            field = newValue;
            Changed = true;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
