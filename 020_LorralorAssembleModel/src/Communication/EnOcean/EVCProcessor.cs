using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.EnOcean
{
    /// <summary>
    /// EnOcean over EVC gateways on one serial line (frames A5 5A, one gateway per address): radio
    /// telegrams go to the parser of their sender's port, answers go back through the gateway the
    /// telegram came from, and the gateways' SMACK filter channels are learned in and cleared with
    /// EVC SMACK commands, each acknowledged by an EVC response. The gateway's command set is not
    /// known here: learn mode is opened by a SMACK packet with state New and a channel cleared by
    /// one with state Nein; a learned sender comes back as a SMACK packet with state New.
    /// </summary>
    public class EVCProcessor : ProcessorBase, IProcessor
    {
        /// <summary>
        /// Filter channels of a gateway.
        /// </summary>
        private const int FilterChannels = 32;

        private byte _teachInGateway;
        private bool _teachInOpen;

        public EVCProcessor(IProtocolConnector connector, IDictionary<EnoceanIdOrg, EnoceanPortMfc> receivePortList)
            : base(connector, new EVCRawPacket())
        {
            _activeSmackFilters = new uint[FilterChannels];
            _receivePortList = receivePortList;
        }

        public bool Trace { get; set; }

        public void ResetPortList()
        {
            ClearActiveSmackFilters();
            _receivePortList.Clear();
        }

        /// <summary>
        /// The ports of a gateway are in the port list already; its learned SMACK senders are shown.
        /// </summary>
        public void InitializeGateway(byte gatewayAddress, List<EnoceanPortMfc> learnList)
        {
            if (Trace)
                LogMfc.Debug("Init EVC-Gateway " + gatewayAddress + ", port count = " + learnList.Count);
            ShowSmackPorts(learnList);
        }

        /// <summary>
        /// A SMACK port of a learned sender takes its filter channel again.
        /// </summary>
        public void InitializePort(EnoceanPortMfc port)
        {
            if (port.SMACK && port.SenderID != null && port.SenderID.ToUint() != 0 && GetChannel4SenderId(port.SenderID) == _noChannelFound)
            {
                int free = Array.IndexOf(_activeSmackFilters, 0u);
                if (free >= 0)
                    _activeSmackFilters[free] = port.SenderID.ToUint();
            }
        }

        /// <summary>
        /// Opens the learn mode of the gateway. The next sender it learns in is given to the port
        /// (any sender when port is null) and reported through the callback.
        /// </summary>
        public bool InitializeTeachIn(byte gatewayAddress, EnoceanPortMfc port, RssEventHandler callback)
        {
            EVCResponsePacket answer = SendReceive(new EVCSmackPacket(gatewayAddress, EVCPacketTypes.EVC_4BS, 0, EnoceanId.Empty, EVCSmackPacket.SmackStates.New));
            if (answer == null || answer.ReturnCode != EVCResponsePacket.ReturnCodes.OK)
                return false;
            _teachInGateway = gatewayAddress;
            _teachInOpen = true;
            Port2Teachin = port;
            TeachinCallback = callback;
            SendTeachInResult(TeachInStates.Active);
            return true;
        }

        /// <summary>
        /// Clears every learned filter channel of the gateway; true when all were cleared.
        /// </summary>
        public bool SmackClearAll(byte gatewayAddress)
        {
            bool success = true;
            for (int channel = 0; channel < _activeSmackFilters.Length; channel++)
            {
                if (_activeSmackFilters[channel] != 0)
                    success &= SmackClearOne(gatewayAddress, EnoceanId.FromUint(_activeSmackFilters[channel]));
            }
            return success;
        }

        public bool SmackClearOne(byte gatewayAddress, EnoceanId senderId)
        {
            byte channel = GetChannel4SenderId(senderId);
            if (channel == _noChannelFound)
                return false;
            EVCResponsePacket answer = SendReceive(new EVCSmackPacket(gatewayAddress, EVCPacketTypes.EVC_4BS, channel, senderId, EVCSmackPacket.SmackStates.Nein));
            if (answer == null || answer.ReturnCode != EVCResponsePacket.ReturnCodes.OK)
            {
                LogMfc.Debug("EVC: clearing " + senderId + " on gateway " + gatewayAddress + " failed: " + answer?.ReturnCode);
                return false;
            }
            _activeSmackFilters[channel] = 0;
            return true;
        }

        /// <summary>
        /// Sends an answer to a device through the gateway at gatewayAddress, from the gateway's
        /// send channel (the sender ID field carries the channel; the gateway puts its own base ID
        /// in front of it).
        /// </summary>
        public void SendAnswer(AnswerPacket answer, EnoceanId destinationId, byte gatewayAddress, byte sendChannel)
        {
            try
            {
                EVCPacket packet = new EVCPacket(destinationId, gatewayAddress, EnoceanId.FromUint(sendChannel), answer);
                packet.FilterChannel = GetChannel4SenderId(destinationId);
                _connector.WriteBytes(packet.ToBytes());
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("Error sending response to " + destinationId, ex);
            }
        }

        public override bool Wait4Sync(int timeout)
        {
            return _connector.Wait4Sync(new byte[] { EVCHeader.SYNC_EVC1, EVCHeader.SYNC_EVC2 }, timeout);
        }

        public override IBasicPacket ReadSinglePacket()
        {
            try
            {
                if (Wait4Sync(cTimeout) && _rawPacket.ReadHeader(_connector) && _rawPacket.ReadPayload(_connector))
                {
                    EVCRawPacket raw = (EVCRawPacket)_rawPacket;
                    switch (raw.Header.PacketType)
                    {
                        case EVCPacketTypes.EVC_RESPONSE:
                        case EVCPacketTypes.EVC_RESPON58:
                            return new EVCResponsePacket(raw);
                        case EVCPacketTypes.EVC_SMACK:
                        case EVCPacketTypes.EVC_TEACHEDIN:
                            return new EVCSmackPacket(raw);
                        case EVCPacketTypes.EVC_TEACHIN:
                            return new EVCTeachinPacket(raw);
                        case EVCPacketTypes.EVC_1BS:
                        case EVCPacketTypes.EVC_RPS:
                            return new EVCPacket1BS(raw);
                        case EVCPacketTypes.EVC_4BS:
                        case EVCPacketTypes.EVC_4BS_ALT:
                            return new EVCPacket4BS(raw);
                        case EVCPacketTypes.EVC_VLD:
                        case EVCPacketTypes.EVC_MSC:
                            return new EVCPacketVLD_D2(raw);
                        default:
                            return new EVCPacket(raw);
                    }
                }
            }
            catch (TimeoutException)
            {
            }
            return null;
        }

        public override void ProcessPackage(IBasicPacket receivedPacket)
        {
            try
            {
                if (receivedPacket is EVCSmackPacket smack)
                {
                    // The gateway reports a sender it learned in, with the filter channel it took.
                    if (smack.SmackState == EVCSmackPacket.SmackStates.New && smack.FilterChannel < _activeSmackFilters.Length)
                    {
                        _activeSmackFilters[smack.FilterChannel] = smack.SenderId.ToUint();
                        TeachIn(smack.SenderId, (byte)smack.OrgSent);
                    }
                }
                else if (receivedPacket is EVCResponsePacket response)
                {
                    if (response.ReturnCode != EVCResponsePacket.ReturnCodes.OK)
                        LogMfc.Debug("Received unexpected EVC response : " + response);
                }
                else if (receivedPacket is EVCPacket packet)
                {
                    if (packet is EVCTeachinPacket || (packet is IParseData4 data4 && !data4.IsData))
                    {
                        TeachIn(packet.SenderId, (byte)packet.RadioType);
                        return;
                    }
                    if (!SenderInPortlist(packet.SenderId, (byte)packet.RadioType, out EEPParser parser))
                    {
                        if (Trace)
                            LogMfc.Debug("Discard EVC Packet from " + packet.SenderId);
                        return;
                    }
                    AnswerPacket answer = null;
                    if (parser is RadioPacket4BSParser_A5 parser4 && packet is IParseData4 packet4)
                        answer = parser4.ParsePacket(packet4);
                    else if (parser is RadioPacket1BSParser_D5 parser1 && packet is IParseData1 packet1)
                        answer = parser1.ParsePacket(packet1);
                    if (answer != null)
                    {
                        EnoceanPortMfc port = _receivePortList[new EnoceanIdOrg(packet.SenderId, (byte)packet.RadioType)];
                        SendAnswer(answer, packet.SenderId, packet.Header.Address, port.SendChannelThermokon);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("EVC ProcessPackage failed", ex);
            }
        }

        /// <summary>
        /// A sender learned in while teach-in is open: the waiting port takes its ID.
        /// </summary>
        private void TeachIn(EnoceanId senderId, byte radioType)
        {
            if (!_teachInOpen)
                return;
            _teachInOpen = false;
            EnoceanPortMfc port = Port2Teachin;
            if (port != null)
            {
                RemovedFromPortlist(port.SenderID, radioType);
                port.SenderID = senderId;
                _receivePortList[new EnoceanIdOrg(senderId, radioType)] = port;
                port.EEPParser.Initialize();
            }
            LogMfc.Debug("EVC gateway " + _teachInGateway + " learned in " + senderId);
            RssEventHandler callback = TeachinCallback;
            Port2Teachin = null;
            TeachinCallback = null;
            SendTeachInResult(port == null || port.EEPParser.RadioType == radioType);
            callback?.Invoke(port);
        }

        public override bool TeachInExpired()
        {
            _teachInOpen = false;
            return base.TeachInExpired();
        }

        private EVCResponsePacket SendReceive(EVCSmackPacket command)
        {
            if (Trace)
                LogMfc.Debug("Sending : " + command);
            _connector.DiscardBuffer();
            _connector.WriteBytes(command.ToBytes());
            IBasicPacket received = ReadSinglePacket();
            // Radio telegrams that come before the response are passed on as usual.
            while (received != null && !(received is EVCResponsePacket))
            {
                ProcessPackage(received);
                received = ReadSinglePacket();
            }
            return (EVCResponsePacket)received;
        }
    }
}
