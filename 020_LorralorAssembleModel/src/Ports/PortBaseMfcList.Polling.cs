using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// The polling an interface runs over its port lists (CommunicationInterface.ExecuteInputs*):
    /// input ports are read, output ports written back.
    /// </summary>
    public partial class PortBaseMfcList
    {
        private int _nextOutputPort;

        /// <summary>
        /// Fast inputs are read on every cycle.
        /// </summary>
        public void ExecuteInputFast()
        {
            PortBaseMfc[] values = Values;
            for (int i = 0; i < values.Length; i++)
            {
                BasicPortBaseMfc port = values[i] as BasicPortBaseMfc;
                if (port != null && port.IsAvailable)
                    port.GetPortValue();
            }
        }

        /// <summary>
        /// Inputs are read when their interval has run down.
        /// </summary>
        public void ExecuteInputSimple()
        {
            PortBaseMfc[] values = Values;
            for (int i = 0; i < values.Length; i++)
            {
                values[i].TimedGetValue();
                ThreadManager.Wait4Single();
            }
        }

        /// <summary>
        /// As ExecuteInputSimple, and failed ports are revived after their interval and get their
        /// heart beat.
        /// </summary>
        public void ExecuteInputComplex()
        {
            PortBaseMfc[] values = Values;
            for (int i = 0; i < values.Length; i++)
            {
                BasicPortBaseMfc port = values[i] as BasicPortBaseMfc;
                if (port != null)
                {
                    port.ReActivateByInterval();
                    port.TimedGetValue();
                    port.ExecuteHeartBeat();
                }
                else
                {
                    values[i].TimedGetValue();
                }
                ThreadManager.Wait4Single();
            }
        }

        public void CheckAllOutputPorts()
        {
            PortBaseMfc[] values = Values;
            for (int i = 0; i < values.Length; i++)
            {
                CheckOutputPort(values[i]);
                ThreadManager.Wait4Single();
            }
        }

        /// <summary>
        /// Writes one output port per call, taking the ports in turn.
        /// </summary>
        public void CheckNextOutputPort()
        {
            PortBaseMfc[] values = Values;
            if (values.Length == 0)
                return;
            if (_nextOutputPort >= values.Length)
                _nextOutputPort = 0;
            CheckOutputPort(values[_nextOutputPort]);
            _nextOutputPort++;
        }

        private static void CheckOutputPort(PortBaseMfc port)
        {
            BasicPortBaseMfc basicPort = port as BasicPortBaseMfc;
            if (basicPort != null && basicPort.FreigabeErr && basicPort.IsAvailable)
                basicPort.CheckOutputPort();
        }
    }
}
