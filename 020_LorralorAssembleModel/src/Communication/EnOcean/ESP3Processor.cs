/*
 * Runs the ESP3 serial protocol of an EnOcean gateway. It reads packets from the connector (sync
 * byte, header, payload), routes radio telegrams to the per-sender parsers in the shared port
 * dictionary, answers teach-in requests and handles Smack mailbox management on the gateway. Smack
 * commands go through SendReceiveSmackPacket, which writes a request and then reads the connector
 * directly until a response arrives. InitializeGateway therefore stops listening while it does
 * this and restores listening afterwards. Two parallel 28-slot arrays track which mailbox index
 * holds which sender. A value of 0 in _activeSmackFilters marks a free slot.
 */
using System;
using System.Collections.Generic;
using Lorralor.Assemble.Model.Communication.EnOcean.Core;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;


namespace Lorralor.Assemble.Model.Communication.EnOcean
{
    public class ESP3Processor : ProcessorBase, IProcessor
    {
        /// <summary>
        /// Gates the verbose debug logging of sent and received Smack packets and teach-in state
        /// changes; errors are logged regardless.
        /// </summary>
        private bool _trace;
        /// <summary>
        /// The single sync marker that Wait4Sync searches for before every packet header is read.
        /// </summary>
        public const int SYNC_ESP3 = 0x55;

        /// <summary>
        /// Set to true only when the gateway setup in InitializeGateway completes without an
        /// exception. Later calls then only display the ports and send no commands.
        /// </summary>
        private bool _bGatewayMode;
        /// <summary>
        /// Parallel to _activeSmackFilters and indexed by mailbox index. It holds the second id
        /// used when a mailbox is deleted; null means the slot is empty.
        /// </summary>
        private readonly EnoceanId[] _mailboxes = new EnoceanId[28];

        public ESP3Processor(IProtocolConnector connector, IDictionary<EnoceanIdOrg , EnoceanPortMfc> receivePortList,
            EnoceanId controllerID)
            : base(connector, new ESP3RawPacket())
        {
            ControllerID = controllerID;
            // Sized to match _mailboxes so that one index addresses both arrays; each entry stores
            // a sender id as a uint, and 0 means free.
            _activeSmackFilters = new uint[28];
            // The dictionary is held by reference, so ResetPortList clears the caller's dictionary
            // as well.
            _receivePortList = receivePortList;
        }

        public bool Trace { get { return _trace; } set { _trace = value; } }

        public void ResetPortList()
        {
            // Gateway mailboxes are removed and the devices reset before the local port list is
            // emptied.
            SmackClearAll();
            _receivePortList.Clear();
        }




        /// <summary>
        /// Returns the first slot whose filter is 0; for example, filters [x, 0, y, ...] give 1. It
        /// returns 255 when all 28 slots are taken, and callers test for that value.
        /// </summary>
        private int GetFreeMailboxes()
        {
            for (var i = 0; i < _activeSmackFilters.Length; i++)
            {
                if (_activeSmackFilters[i] == 0)
                {
                    return i;
                }
            }
            return 255;

        }

        /// <see cref="IProcessor.InitializeGateway"/>
        public void InitializeGateway(List<EnoceanPortMfc> learnList)
        {
            // The gateway is already configured, so it only logs and shows the ports; nothing is
            // written to the device.
            if (_bGatewayMode)
            {
                if (Trace)
                {
                    LogMfc.Debug("Skipping init ESP3-Gateway , port count = " + learnList.Count.ToString());
                }
                ShowSmackPorts(learnList);
            }
            else
            {

                // The listening state is remembered so that the finally block can restore it, even
                // when the setup throws.
                bool active = IsListening;
                if (active)
                {
                    if (Trace)
                    {
                        LogMfc.Debug("Switching to passive mode");
                    }
                    StopListen();
                }

                try
                {
                    // The count is cast to a byte for WR_POSTMASTER, so only its low 8 bits reach
                    // the gateway.
                    int listenCount = CountSmackPorts(learnList);
                    LogMfc.Debug("Setting up " + listenCount.ToString() + " listeners");

                    ResponsePacket answer = SendReceiveSmackPacket(ESP3SmackPacket.WR_POSTMASTER((byte)listenCount));
                    // A return code of 0 means success. A failed or missing answer is not treated
                    // as an error, and the setup continues.
                    if (answer != null && (byte)answer.ReturnCode == 0)
                    {
                        LogMfc.Debug("Succefully set Postmaster");
                    }
                    // Loads the learned clients the gateway already knows into the slot arrays
                    // before the ports are shown.
                    RefreshSmackLearnList();
                    ShowSmackPorts(learnList);
                    _bGatewayMode = true;
                }
                catch (Exception e)
                {
                    // Exceptions are swallowed here. _bGatewayMode stays false, so the next call
                    // attempts the full setup again.
                    LogMfc.Debug("Error while initialising Gateway(SMACK) : " + e.Message);
                }
                finally
                {
                    if (active)
                    {
                        StartListen();
                    }
                }
            }

        }

        /// <summary> send a SMART Acknowledged packet and wait for the answer,parse it if present  </summary>
        private ResponsePacket SendReceiveSmackPacket(ESP3SmackPacket smackpacket)
        {
            if (Trace)
            {
                LogMfc.Debug("Sending : " + smackpacket.ToString());
            }

            // Stale input is discarded first, so the packets read next can only follow this
            // request.
            _connector.DiscardBuffer();
            _connector.WriteBytes(smackpacket.ToBytes());
            IBasicPacket receivedPacket = ReadSinglePacket();
            // Radio or event packets that arrive before the response are logged and dropped; they
            // are not passed to ProcessPackage. The loop ends at the first ResponsePacket, or at
            // null when reading times out or fails.
            while (receivedPacket != null && !(receivedPacket is ResponsePacket))
            {
                LogMfc.Debug("Unexpected Packet received : " + receivedPacket.ToString());
                receivedPacket = ReadSinglePacket();
            }
            if (receivedPacket == null)
            {
                LogMfc.Debug("Received no answer");
                return null;
            }
            ResponsePacket resp = (ResponsePacket)receivedPacket;
            if (Trace)
            {
                LogMfc.Debug("  Received : " + resp.ToString());
            }
            return resp;
        }

        ///<summary>sends request for learned clients and saves the answer</summary>
        private void RefreshSmackLearnList()
        {

            // get learnt clients
            ResponsePacket answer = SendReceiveSmackPacket(ESP3SmackPacket.RD_LEARNEDLIENTS());
            // When there is no answer or the return code is non-zero, both slot arrays are left
            // unchanged.
            if (answer != null && (byte)answer.ReturnCode == 0)
            {
                ESP3SmackClientResponse[] clientInfo = ESP3SmackPacket.PARSE_LEARNDCLIENTS_RESPONSE(answer.ResponseData);
                if (clientInfo != null)
                {
                    foreach (ESP3SmackClientResponse clientResp in clientInfo)
                    {
                        // Clients reported at index 28 or above cannot be stored and are only
                        // logged.
                        if (clientResp.MailboxIndex < _activeSmackFilters.Length)
                        {
                            // The client id becomes the slot's filter value, and the postmaster id
                            // is kept for a later DEL_MAILBOX.
                            _activeSmackFilters[clientResp.MailboxIndex] = (clientResp.ClientId).ToUint();
                            _mailboxes[clientResp.MailboxIndex] = clientResp.PostmasterId;
                            if (Trace)
                            {
                                LogMfc.Debug("Found " + clientResp.ClientId + " @ index " + clientResp.MailboxIndex.ToString() +
                                           " with PostMaster " + clientResp.PostmasterId + " in list");
                            }
                        }
                        else
                        {
                            LogMfc.Debug("Found " + clientResp.ClientId + " @ index " + clientResp.MailboxIndex.ToString() +
                                       " with PostMaster " + clientResp.PostmasterId);
                        }
                    }
                }
            }
        }

        /// <see cref="IProcessor.InitializeTeachIn"/>
        public bool InitializeTeachIn(EnoceanPortMfc port2teachin, RssEventHandler callback)
        {

            // Enables simple learn mode, passing 60000 to WR_LEARNMODE. The result depends only on
            // whether the gateway answers with return code 0.
            ResponsePacket answer = SendReceiveSmackPacket(ESP3SmackPacket.WR_LEARNMODE(true, ESP3SmackPacket.SmackLearnMode.Simple, 60000));
            if (answer != null && (byte)answer.ReturnCode == 0)
            {
                if (Trace)
                {
                    LogMfc.Debug("Set Smack-Teach-In active");
                }
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <see cref="IProcessor.SmackClearAll"/>
        public bool SmackClearAll()
        {
            // Calls SmackClearOne for each occupied slot. A slot is freed only when its deletion
            // succeeds, so failed slots keep their values.
            for (int i = 0; i < _activeSmackFilters.Length; i++)
            {
                if (_activeSmackFilters[i] != 0)
                {
                    SmackClearOne(EnoceanId.FromUint(_activeSmackFilters[i]));
                }
            }
            return false;
        }

        /// <see cref="IProcessor.SmackClearOne"/>
        public bool SmackClearOne(EnoceanId senderid)
        {
            bool bSucces = true;

            // 255 signals that no slot matches this sender. In that case no mailbox deletion is
            // tried, but the reset below is still sent.
            byte foundIndex = GetChannel4SenderId(senderid);
            if (foundIndex != 255)
            {
                //  try deleting the old postmaster device : 1. postmaster id , 2 : ControllerID
                ResponsePacket answer = SendReceiveSmackPacket(ESP3SmackPacket.DEL_MAILBOX(senderid, _mailboxes[foundIndex]));
                if (answer != null && (byte)answer.ReturnCode == 0)
                {
                    // Both arrays are cleared together, so the slot can be found again by
                    // GetFreeMailboxes.
                    _activeSmackFilters[foundIndex] = 0;
                    _mailboxes[foundIndex] = null;
                    LogMfc.Debug("Removed old mailbox of pm " + senderid);
                }
                else
                {
                    // Fallback when deleting with the stored id fails: the same mailbox is
                    // requested again with the controller's own id as the second id.
                    answer = SendReceiveSmackPacket(ESP3SmackPacket.DEL_MAILBOX(senderid, ControllerID));
                    if (answer != null && (byte)answer.ReturnCode == 0)
                    {
                        _activeSmackFilters[foundIndex] = 0;
                        _mailboxes[foundIndex] = null;
                        LogMfc.Debug("Removed old mailbox " + senderid);
                    }
                    else
                    {
                        bSucces = false;
                        LogMfc.Debug("Tried to delete old mailbox " + senderid + " but received " + answer?.ReturnCode.ToString());
                    }


                }
            }
            // The reset is sent in every case, whether or not a slot was found or deleted.
            ResponsePacket resetAnswer = SendReceiveSmackPacket(ESP3SmackPacket.WR_RESET(senderid));
            if (resetAnswer != null && (byte)resetAnswer.ReturnCode == 0)
            {
                LogMfc.Debug("Reset Command send to " + senderid);
            }
            else
            {
                bSucces = false;
                LogMfc.Debug("Tried to reset Device " + senderid + " but received " + resetAnswer?.ReturnCode.ToString());
            }
            // True only if the reset succeeded and, where a slot existed, one of the two delete
            // attempts also succeeded.
            return bSucces;
        }

        /// <see cref="IProcessor.Wait4Sync"/>
        public override bool Wait4Sync(int timeout)
        {
            // Blocks until the sync byte is seen or the timeout expires.
            return _connector.Wait4Sync(new byte[]{SYNC_ESP3}, timeout);
        }

        /// <see cref="ProcessorBase.ProcessPackage"/>
        public override void ProcessPackage(IBasicPacket receivedPacket)
        {
            // ReadSinglePacket returns null on timeout or on a bad packet; such calls are ignored
            // here.
            if (receivedPacket == null)
            {
                return;
            }
            try
            {
                // maybe teach-in

                if (receivedPacket is RadioPacket)
                {
                    RadioPacket packet = (RadioPacket)receivedPacket;
                    // When the schema asks for it, the sender id of every radio telegram is queued
                    // for offline visualization, before any filtering.
                    if (_connector.ConnectInfo != null && _connector.ConnectInfo.Schema.SendVisual2Offline)
                        _connector.ConnectInfo.Schema.Packs.OfflineVisualizationPack.Enqueue(new DataItem(ConfigProperties.OfflineVisualMsg_SenderID, _connector.ConnectInfo.Schema.Serializer.SerializeString(packet.SenderId.ToString()), _connector.ConnectInfo.Schema.ControlSystemGuid, _connector.ConnectInfo.ID), System.DateTime.Now.Ticks,false);
                    // A radio packet of this kind whose IsData flag is false is treated as a
                    // teach-in telegram, not as data.
                    if (packet is IParseData4 && !((IParseData4)packet).IsData)// no data - is teach-in
                    {
                        TeachIn TeachInPacket = new TeachIn((IParseData4)packet);
                        LogMfc.Debug("Received : " + TeachInPacket.ToString());
                        EEPParser port;
                        AnswerPacket teachInAnswer;
                        bool result = false;

                        // Accepted only if the sender with this radio type is in the port list and
                        // the function types match. A different device type is only logged and
                        // still answered as stored.
                        if (SenderInPortlist(packet.SenderId, (byte)packet.RadioType, out port))
                        {
                            if (port.FunctionType == TeachInPacket.FunctionType)
                            {
                                teachInAnswer = TeachInPacket.CreateAnswer(TeachIn.EepResults.Supported, TeachIn.LearnResults.Stored);
                                port.Initialize();
                                if (port.DeviceType == TeachInPacket.DeviceType)
                                {
                                    LogMfc.Debug("Type matching");
                                }
                                else
                                {
                                    LogMfc.Debug("Type not matching, BUT functionality is and answering");
                                }
                                result = true;
                            }
                            else
                            {
                                teachInAnswer = TeachInPacket.CreateAnswer(TeachIn.EepResults.NotSupported, TeachIn.LearnResults.Ignored);
                                LogMfc.Debug("Rejecting because function type doese not match");
                            }
                        }
                        else
                        {
                            teachInAnswer = TeachInPacket.CreateAnswer(TeachIn.EepResults.NotSupported, TeachIn.LearnResults.Ignored);
                            LogMfc.Debug("Rejecting because port not in List");
                        }
                        // All three branches end here, so the result is reported and a reply is
                        // sent to the sender even when the request is rejected.
                        SendTeachInResult(result);
                        SendAnswer(teachInAnswer, packet.SenderId);
                    }
                    // check for universal teach-in
                    else if (packet.RadioType == EnoceanRadioTypes.RadioUTI_D4)
                    {


                        bool bSuccess = false;
                        UniversalTeachIn UTIpacket = (UniversalTeachIn)packet;

                        if (UTIpacket.ResponseExpected && UTIpacket.Response == UniversalTeachIn.Responses.None)
                        {
                            if (UTIpacket.Request == UniversalTeachIn.Requests.TeachOut || UTIpacket.Request == UniversalTeachIn.Requests.TeachIn || UTIpacket.Request == UniversalTeachIn.Requests.TeachInOut)
                            {
                                EEPParser port;
                                if (SenderInPortlist(packet.SenderId, UTIpacket.DevRadioType, out port))
                                {
                                    if (port.FunctionType == UTIpacket.DevFunctionType)
                                    {
                                        UTIpacket.Response = UniversalTeachIn.Responses.TeachedIn;
                                        port.Initialize();
                                        if (port.DeviceType == UTIpacket.DevDeviceType)
                                        {
                                            LogMfc.Debug("Exactly Match");
                                        }
                                        else
                                        {
                                            LogMfc.Debug("Type is different");
                                        }
                                        bSuccess = true;
                                    }
                                    else
                                    {
                                        UTIpacket.Response = UniversalTeachIn.Responses.Error;
                                        LogMfc.Debug("Functiontype is different");
                                    }
                                }
                                else
                                {
                                    // Unknown senders get no radio reply; only the failed result
                                    // is reported.
                                    LogMfc.Debug("Not in PortList");
                                    SendTeachInResult(bSuccess);
                                    return;
                                }
                            }
                            else
                            {
                                LogMfc.Debug("Request ist not Teach-In" + UTIpacket.ToString());
                                SendTeachInResult(bSuccess);
                                return;
                            }

                            // The received packet is reused as the reply: it is addressed back to
                            // its sender and sent from the controller, carrying either TeachedIn
                            // or Error as set above.
                            UTIpacket.DestinationId = UTIpacket.SenderId;
                            UTIpacket.SenderId = ControllerID;
                            byte[] senddata = UTIpacket.ToBytes();
                            _connector.WriteBytes(senddata);
                            SendTeachInResult(bSuccess);
                            return;
                        }
                        // Universal teach-in telegrams never reach the normal data parsing below.
                        return;
                    }


                    EnoceanIdOrg padr = new EnoceanIdOrg(packet.SenderId, (byte)packet.RadioType);
                    EEPParser port_;
                    // Ordinary data goes to the sender's parser. The parser's answer, if there is
                    // one, is sent back to that sender.
                    if (SenderInPortlist(packet.SenderId, (byte)packet.RadioType, out port_))
                    {
                        AnswerPacket answer = port_.ParsePacket(packet);
                        if (answer != null)
                        {
                            SendAnswer(answer, packet.SenderId);
                        }
                    }
                    else
                    {
                        LogMfc.Debug("Discard Radio Packet from " + packet.SenderId?.ToString());
                    }
                }
                else if (receivedPacket is ResponsePacket)
                {
                    ResponsePacket resp = (ResponsePacket)receivedPacket;
                    // all received response-Packets go to SendReceive() and are not handled here
                    if ((byte)resp.ReturnCode != 0)
                    {
                        LogMfc.Debug("Received unexpected Response Code : " + resp.ReturnCode.ToString() + " for " + resp.ToString());
                    }
                }
                else if (receivedPacket is EventPacket)
                {
                    EnoceanId subid;
                    EnoceanId postmasteradr;

                    EventPacket e = (EventPacket)receivedPacket;
                    switch (e.EventCode)
                    {
                        // Duty-cycle limit events are ignored without logging.
                        case EventPacket.EventCodes.CO_DUTYCYCLE_LIMIT:

                            break;
                        case EventPacket.EventCodes.SA_CONFIRM_LEARN:
                            // At least 16 bytes are needed, because single bytes are read at
                            // offsets 3 to 5 and ids at offsets 7 and 11.
                            if (e.EventData.Length < 16)
                            {
                                LogMfc.Debug("Received ConfirmLeanPacket to Short - len = " + e.EventData.Length.ToString());
                                break;
                            }
                            // Byte 3 is used as the radio type for the port lookup, byte 4 is
                            // compared with the port's FunctionType, and byte 5 with its
                            // DeviceType.
                            byte PostmasterRadioType = e.EventData[3];
                            byte vendor = e.EventData[4];
                            byte device = e.EventData[5];
                            subid = EnoceanId.FromByteArray(e.EventData, 7);
                            postmasteradr = EnoceanId.FromByteArray(e.EventData, 11);


                            LogMfc.Debug("Received ConfirmLearnPacket from " + postmasteradr?.ToString() + " Channel : " + PostmasterRadioType.ToString("X") + " - Ticket : " + vendor.ToString("X") + " - Signal : " + device.ToString("X")+" Device ID : "+subid?.ToString());
                            EEPParser enocean_port;
                            if (SenderInPortlist(postmasteradr, PostmasterRadioType, out enocean_port))
                            {
                                // A 3-byte response: bytes 0–1 carry a 16-bit value and byte 2 a
                                // result code. If the sender is not in the port list, no response
                                // is written at all.
                                ResponsePacket answer = new ResponsePacket(ResponsePacket.ReturnCodes.OK, 3);
                                if (enocean_port.FunctionType == vendor)
                                {
                                    // A free slot is required; when all 28 are taken, code 19 is
                                    // returned and nothing is stored.
                                    int Index = GetFreeMailboxes();
                                    if (Index == 255)
                                    {
                                        answer.ResponseData[2] = 19;//No free mailboxes
                                    }
                                    else
                                    {
                                        // 400 is written low byte first, so byte 0 = 0x90 and byte
                                        // 1 = 0x01.
                                        Bits.SetShortLsbFirst(answer.ResponseData, 0, 400);//Mailbox set for index

                                        answer.ResponseData[2] = 0;
                                        enocean_port.Initialize();
                                        // Occupying the slot makes the postmaster address count as
                                        // an active filter; subid is kept in _mailboxes.
                                        _activeSmackFilters[Index] = postmasteradr.ToUint();
                                        _mailboxes[Index] = subid;

                                        if (enocean_port.DeviceType == device)
                                        {
                                            LogMfc.Debug("Type matching");
                                        }
                                        else
                                        {
                                            LogMfc.Debug("Type not matching, BUT functionality is and answering");
                                        }

                                    }

                                }
                                else
                                {
                                    // A function type mismatch answers with code 17 and allocates
                                    // no slot.
                                    answer.ResponseData[2] = 17;
                                    LogMfc.Debug("Functiontype do not match");
                                }
                                _connector.WriteBytes(answer.ToBytes());
                            }
                            break;
                        // These events are only logged; they change no state.
                        case EventPacket.EventCodes.SA_RECLAIM_NOT_SUCCESSFUL:
                        case EventPacket.EventCodes.SA_LEARN_ACK:
                        case EventPacket.EventCodes.CO_READY:
                        case EventPacket.EventCodes.CO_EVENT_SECUREDEVICES:
                        case EventPacket.EventCodes.CO_TRANSMIT_FAILED:
                        case EventPacket.EventCodes.Other:
                            LogMfc.Debug("Received : Event-Packet " + e.EventCode.ToString());

                            break;
                    }
                }
                else
                {
                    LogMfc.Debug("Received unknown type : " + receivedPacket.Packettype.ToString());
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so one faulty packet does not stop
                // processing of later ones.
                LogMfc.DebugExc("ProcessPackage failed" , ex);
            }
            return;

        }

        /// <see cref="ProcessorBase.ReadSinglePacket"/>
        public override IBasicPacket ReadSinglePacket()
        {
            try
            {
                // The header is read only after sync, and the payload only after a valid header.
                // PacketFactory turns the raw packet into a typed packet.
                if (Wait4Sync(cTimeout) && _rawPacket.ReadHeader(_connector))
                {
                    if (_rawPacket.ReadPayload(_connector))
                    {
                        return PacketFactory.CreateFrom(_rawPacket);
                    }
                }

            }
            catch (TimeoutException)
            {

            }
            // Reached on a timeout, a missing sync, or a failed header or payload read.
            return null;
        }

        /// <summary> sending answer to an answerpacket to an enocean device; constructs radio wrapper using enocean controller adress </summary>
        public void SendAnswer(AnswerPacket answer, EnoceanId destinationId)
        {
            try
            {
                // The answer is wrapped in a radio telegram sent from the controller id. Write
                // errors are logged and not thrown to the caller.
                RadioPacket radio = new RadioPacket(ControllerID, destinationId, answer);
                _connector.WriteBytes(radio.ToBytes());
            }
            catch (Exception ex)
            {
                LogMfc.DebugExc("Error sending response to " + destinationId.ToString(),ex);
            }
        }

    }
}
