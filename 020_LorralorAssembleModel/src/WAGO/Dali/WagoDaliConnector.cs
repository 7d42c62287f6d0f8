using System;
using System.Collections.Generic;
using System.Threading;
using Lorralor.Assemble.Model.Communication.Wago;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using MbxRcvMessage = Wago.DaliConfiguration.Communication.MbxRcvMessage;

namespace Lorralor.Assemble.Model.WAGO.Dali
{
    /// <summary>
    /// The DALI master of a WAGO DALI terminal, driven through the terminal's mailbox. A request is
    /// one message: protocol id, sequence id, then its fields (address type, address, gear id and
    /// command for a command; address type, address and level for arc power). The terminal
    /// answers with a message of the same protocol and sequence id (MbxRcvMessage), which
    /// OnMailBoxMessageRcvd hands on and GetConnectorForSequenceId leads back to the connector
    /// that asked. Groups above 15 are virtual: this connector keeps their members and sends the
    /// level to each of them.
    /// </summary>
    public class WagoDaliConnector
    {
        private readonly MailboxOverModbusTCP _mailbox;
        private readonly int _pollInterval;
        private readonly Dictionary<int, PortConnector> _requests = new Dictionary<int, PortConnector>();
        private readonly Dictionary<byte, List<byte>> _virtualGroups = new Dictionary<byte, List<byte>>();
        private byte _sequence;
        private volatile bool _running;
        private Thread _thread;

        /// <summary>
        /// registerTimeout: milliseconds between two looks into the mailbox.
        /// </summary>
        public WagoDaliConnector(MailboxOverModbusTCP mailbox, ushort registerTimeout)
        {
            _mailbox = mailbox;
            _pollInterval = Math.Max(1, (int)registerTimeout);
        }

        public event EventHandler<MbxRcvMessage> OnMailBoxMessageRcvd;

        public bool Trace { get; set; }

        public bool IsOpen => _mailbox.IsOpen;

        /// <summary>
        /// The DALI bus voltage the terminal measured last, in volts.
        /// </summary>
        public double BusVoltage { get; private set; }

        public void StartMailBox()
        {
            if (_running)
                return;
            _running = true;
            _thread = new Thread(Poll) { IsBackground = true, Name = "WagoDali " + _mailbox.Address };
            _thread.Start();
        }

        public void StopMailBox()
        {
            _running = false;
            if (_thread != null && _thread != Thread.CurrentThread)
                _thread.Join(10 * _pollInterval + 1000);
            _thread = null;
        }

        /// <summary>
        /// Takes the mailbox up again if it was stopped; the connection itself is the coupler's.
        /// </summary>
        public void Reconnect()
        {
            if (!_running)
                StartMailBox();
        }

        public PortConnector GetConnectorForSequenceId(byte protocolId, byte sequenceId)
        {
            lock (_requests)
            {
                PortConnector connector;
                return _requests.TryGetValue(protocolId << 8 | sequenceId, out connector) ? connector : null;
            }
        }

        /// <summary>
        /// A voltage measurement: tenths of volts, high byte first.
        /// </summary>
        public void CollectBusVoltage(byte[] data)
        {
            if (data != null && data.Length >= 2)
                BusVoltage = (data[0] << 8 | data[1]) / 10.0;
        }

        public bool SendDaliCommand(PortConnector connector, byte address, AddressType addressType, byte gearId, GearCommand command)
        {
            return Send(connector, ProtocolId.DaliCommand, (byte)addressType, address, gearId, (byte)command);
        }

        public bool DirectArcPowerGear(PortConnector connector, byte address, AddressType addressType, byte level)
        {
            return Send(connector, ProtocolId.DaliArcPower, (byte)addressType, address, level);
        }

        /// <summary>
        /// On is the highest arc power level (254), off the Off command.
        /// </summary>
        public bool SwitchGearOnOff(PortConnector connector, byte address, AddressType addressType, bool on)
        {
            return on ? DirectArcPowerGear(connector, address, addressType, 254) : SendDaliCommand(connector, address, addressType, 0, GearCommand.Off);
        }

        public bool VirtualGroupDapcCommand(PortConnector connector, byte group, byte level)
        {
            List<byte> members;
            lock (_virtualGroups)
            {
                if (!_virtualGroups.TryGetValue(group, out members) || members.Count == 0)
                    return false;
                members = new List<byte>(members);
            }
            bool ok = true;
            foreach (byte address in members)
                ok &= DirectArcPowerGear(connector, address, AddressType.IndirectArco, level);
            return ok;
        }

        public bool GroupAssignementStandard(PortConnector connector, KindOfControl kind, byte address, AddressType addressType, byte group, bool add)
        {
            GearCommand first = add ? GearCommand.AddToGroup0 : GearCommand.RemoveFromGroup0;
            return SendDaliCommand(connector, address, addressType, 0, (GearCommand)((int)first + group));
        }

        /// <summary>
        /// Adds the gear to a virtual group or takes it out; exclusive takes it out of the other
        /// virtual groups first.
        /// </summary>
        public bool VirtualGroupAssignment(PortConnector connector, byte address, byte group, bool add, bool exclusive)
        {
            lock (_virtualGroups)
            {
                if (exclusive)
                {
                    foreach (List<byte> members in _virtualGroups.Values)
                        members.Remove(address);
                }
                List<byte> group_;
                if (!_virtualGroups.TryGetValue(group, out group_))
                    _virtualGroups[group] = group_ = new List<byte>();
                if (!add)
                    return group_.Remove(address);
                if (!group_.Contains(address))
                    group_.Add(address);
                return true;
            }
        }

        public bool StartDimming(PortConnector connector, byte address, bool isShortAddress, bool repeat, bool up, DimmCondition condition)
        {
            AddressType addressType = isShortAddress ? AddressType.IndirectSpecialCmds : AddressType.IndirectSpecialCmdsGroup;
            return Send(connector, ProtocolId.DaliDimming, (byte)addressType, address, (byte)(up ? 1 : 2), (byte)(repeat ? 1 : 0), (byte)condition);
        }

        public bool StopDimming(PortConnector connector, byte address)
        {
            return Send(connector, ProtocolId.DaliDimming, (byte)AddressType.IndirectSpecialCmds, address, 0, 0, (byte)DimmCondition.Standard);
        }

        public bool StartBlink(PortConnector connector, byte address)
        {
            return Send(connector, ProtocolId.DaliBlink, (byte)AddressType.IndirectSpecialCmds, address, 1);
        }

        public bool StopBlink(PortConnector connector, byte address)
        {
            return Send(connector, ProtocolId.DaliBlink, (byte)AddressType.IndirectSpecialCmds, address, 0);
        }

        private bool Send(PortConnector connector, byte protocolId, params byte[] fields)
        {
            byte sequence;
            lock (_requests)
            {
                sequence = ++_sequence;
                if (connector != null)
                    _requests[protocolId << 8 | sequence] = connector;
                else
                    _requests.Remove(protocolId << 8 | sequence);
            }
            byte[] message = new byte[2 + fields.Length];
            message[0] = protocolId;
            message[1] = sequence;
            fields.CopyTo(message, 2);
            if (Trace)
                LogMfc.Debug("WagoDali " + _mailbox.Address + " send " + BitConverter.ToString(message));
            return _mailbox.Send(message);
        }

        private void Poll()
        {
            while (_running)
            {
                byte[] raw = null;
                try
                {
                    raw = _mailbox.Receive();
                    if (raw != null && raw.Length > 0)
                        OnMailBoxMessageRcvd?.Invoke(this, new MbxRcvMessage(raw));
                }
                catch (Exception exc)
                {
                    LogMfc.DebugExc("WagoDali " + _mailbox.Address, exc);
                }
                if (raw == null || raw.Length == 0)
                    Thread.Sleep(_pollInterval);
            }
        }
    }
}
