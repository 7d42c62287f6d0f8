/*
 * Connects a payment card reader, driven through the com.bitmick.marshall vending framework, to
 * the port-and-connector model. Each session slot gets a block of connectors for start/end,
 * quantity, price, product code, state, transaction text, active flag and card number. Connector
 * writes reach the nested vend_machine through ConnectorValueChanged, and the framework's
 * callbacks to vend_machine write session states back into the port's connector arrays. Only one
 * request runs at a time, guarded by IsInProcess; work that arrives while busy is queued and
 * replayed by the periodic GetPortValue poll. SchemaStarted sizes the session arrays and leaves
 * simulation mode only for a matching module and COM port.
 */
using com.bitmick.marshall.interfaces;
using com.bitmick.marshall.models;
using com.bitmick.marshall.protocol;
using com.bitmick.marshall.utils;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Modules;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Communication;
using Lorralor.Assemble.Model.Serializer;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Lorralor.Assemble.Model.Communication.Nayax;
using Lorralor.Assemble.Model.Compatibility;


namespace Lorralor.Assemble.Model.Ports.Extensions
{
#region Port NayaxPortMfc
    /// <summary>
    /// Port that owns one vend_machine (eut) and the connectors it reads and writes. The entry
    /// points called by the host (poll, connector change, enable change) take the port monitor
    /// before they touch eut.
    /// </summary>
    public class NayaxPortMfc : BasicPortBaseMfc, ITimedGetValue, ISerializeMfc, IDisposable
    {
        #region Port spezifische Feldeigenschaften

        /// <summary>
        /// Connector IDs. Single connectors use fixed IDs. Each per-session kind starts a block of
        /// 16 IDs at the listed base and adds the slot index, so Price for slot index 2 is 64 + 2 =
        /// 66. ConnectorValueChanged recognises StartEndSession writes by the range 32 to 47.
        /// </summary>
        public enum Connectors : byte 
        {
            Current = 1,
            Freigabe = 2,

            Reconnect = 12,
            MachineType = 13,
            OpenedSessionCount = 14,
            SwVersion = 15,
            ReaderEnabled = 16,
            CancelSession = 17,
            FinishSeconds = 18,
            StopWithCard = 19,
            SessionOfCard = 20,
            IgnoreAutoPPCards = 21,
            SerialNumber = 22,

            StartEndSession = 32,	      // 16 Stk., Type=Bool
            Quantity = 48,		      // 16 Stk., Type=Number
            Price = 64,		      // 16 Stk., Type=Number
            ProductCode = 80,                  // 16 Stk., Type=Number
            SessionState = 96,                 // 16 Stk., Type=Number
            TransactionInfo = 112,             // 16 Stk., Type=Text
            SessionActive = 128,               // 16 Stk., Type=Bool
            CardNumber = 144                   // 16 Stk., Type=Text
        };

        /// <summary>
        /// Adapter between the port and the vending framework. It receives the framework's vend
        /// callbacks, tracks which slot's request is in flight, and holds the two queues that the
        /// port drains in GetPortValue.
        /// </summary>
        public class vend_machine :
            vmc_vend_t.vend_callbacks_t, IDisposable
        {
            #region vend_machine Eigenschaften

            private object _my_lock = new object();
            /// <summary>
            /// Set by start() and cleared while handling the first onOpenedSessions entry, so
            /// restored sessions are matched only once after each start.
            /// </summary>
            private bool _starting;
            /// <summary>
            /// Busy flag. It is true from the moment a start or close request is sent until a vend
            /// approval, denial, settlement or cancel clears it.
            /// </summary>
            private bool _isInProcess;
            /// <summary>
            /// In simulation every session method returns at once and is_ready reports true, so the
            /// port can run without a reader attached.
            /// </summary>
            private bool _isSimulation;
            NayaxPortMfc _port;
            public vmc_framework vmc_instance;
            /// <summary>
            /// displayedSessions holds slot indexes whose start was requested while busy.
            /// closableSessions holds slot indexes whose close was requested while busy, with -1
            /// standing for the dummy session.
            /// </summary>
            internal Queue displayedSessions = new Queue();
            internal Queue closableSessions = new Queue();
            private string _tag;

            /// <summary>
            /// Indexed by session slot and reallocated to ConnectorCount by the port. A null entry
            /// in sessions means no open session at that slot.
            /// </summary>
            public vmc_vend_t.vend_session_t[] sessions;
            public vmc_vend_t.vend_session_data_t[] cardInfos;
            /// <summary>
            /// The product-999 vend used when a card is presented again to end its own session; it
            /// stays non-null while that vend is pending.
            /// </summary>
            public vmc_vend_t.vend_session_t dummySession;
            /// <summary>
            /// Index of the slot whose request is in flight, or -1 when none is. Every callback
            /// uses it to decide which slot's connectors to update.
            /// </summary>
            int runnig_session_number = -1;
            /// <summary>
            /// Sets the serial low-level transport before configure, then attaches the link, vend
            /// and general callbacks to the framework object returned by getInstance. sessions and
            /// cardInfos stay null until the port sizes them.
            /// </summary>
            public vend_machine(vmc_configuration config, NayaxPortMfc port)
            {
                _port = port;
                vmc_instance = vmc_framework.getInstance();
                vmc_config = config;
                vmc_instance.link.set_lowlevel(new lowlevel_serial());
                vmc_instance.configure(vmc_config);
                _callback = new vmc_link_callback(_port);
                vmc_instance.link.events = _callback;
                vmc_instance.vend.register_callbacks(this);
                _time_update = new time_update_callback(_port);
                vmc_instance.general.register_callbacks(_time_update);

                for (int p = 0; p < ignoreAutoPPCard.Length; p++)
                {
                    ignoreAutoPPCard[p] = false;
                }

            }
            public vmc_configuration vmc_config;
            public ushort[] openedSessions = new ushort[16];
            /// <summary>
            /// ignoreAutoPPCard[i] marks slot i as approved with a proprietary card while
            /// IgnoreAutoPPCards is on; get_price then reports 0 for that slot.
            /// </summary>
            public bool[] ignoreAutoPPCard = new bool[16];
            vmc_link_callback _callback;
            time_update_callback _time_update;
            public bool IsInProcess
            {
                set
                {
                    _isInProcess = value;
                }
                get
                {
                    return _isInProcess;
                }
            }
            public bool IsSimulation
            {
                get
                {
                    return _isSimulation;
                }
                set
                {
                    _isSimulation = value;
                }
            }
            /// <summary>
            /// Setting TAG also prefixes the log tags of both callback objects, so their log lines
            /// show which reader they came from.
            /// </summary>
            public string TAG
            {
                set
                {
                    _tag = value;
                    if (_callback != null) _callback.owner_tag = _tag + " .vmc_link_callback.";
                    if (_time_update != null) _time_update.owner_tag = _tag + " .time_update_callback.";
                    
                }
                get
                {
                    return _tag;
                }
            }
            #endregion

            #region vend_machine Methoden
            /// <summary>
            /// Resets the queues, the running index and the busy flag before starting the
            /// framework, so nothing queued against a previous connection is replayed.
            /// </summary>
            public void start()
            {
                if (IsSimulation) return;
                _starting = true;
                closableSessions.Clear();
                displayedSessions.Clear();
                runnig_session_number = -1;
                IsInProcess = false;
                vmc_instance.start();
            }
            /// <summary>
            /// Clears the queues and the busy flag before cleanSessions, so the first close there
            /// is sent at once. The framework is stopped afterwards.
            /// </summary>
            public void stop()
            {
                if (IsSimulation) return;
                runnig_session_number = -1;
                IsInProcess = false;
                closableSessions.Clear();
                displayedSessions.Clear();
                cleanSessions();
                vmc_instance.stop();
            }

            /// <summary>
            /// Closes every slot that still holds a session, then the dummy. Only the first close
            /// finds the busy flag clear and is sent; later closes, and the dummy, go into
            /// closableSessions.
            /// </summary>
            private void cleanSessions()
            {
                for (int i = 0; i < sessions.Length; i++)
                {
                    if (sessions[i] != null)
                        close_session(i);
                }
                close_session_dummy();
            }

            /// <summary>
            /// Reports true in simulation; otherwise it asks the framework's vend layer.
            /// </summary>
            public bool is_ready()
            {
                if (IsSimulation) return true;
                return vmc_instance.vend.is_ready();
            }
            /// <summary>
            /// When idle, starts a session for slot sessionId. Any framework session left at that
            /// slot is closed, the slot is emptied, and a new session of session_type is started.
            /// The vend_session_t itself is built later in onSessionBegin. When busy, the index is
            /// queued and started later from GetPortValue.
            /// </summary>
            public void start_session(int sessionId, int session_type)
            {
                if (IsSimulation) return;
                if (!IsInProcess)
                {
                    IsInProcess = true;
                    if (_port.Trace) LogMfc.Debug(TAG + "..Start Session " + sessionId.ToString());
                    runnig_session_number = sessionId;
                    if (sessions[sessionId] != null)
                    {
                        vmc_instance.vend.session_close(sessions[sessionId]);
                    }
                    sessions[sessionId] = null;
                    vmc_instance.vend.session_start(session_type);
                    
                    // Value 2 is WaitingForCard in SessionStates. The text connectors are blanked
                    // so the previous transaction's data no longer shows.
                    _port.connectorSessionStates[runnig_session_number].Value = 2;
                    _port.connectorTransactionInfos[runnig_session_number].Value = new DoubleN(string.Empty);
                    _port.connectorCardNumbers[runnig_session_number].Value = new DoubleN(string.Empty);
                }
                else
                {
                    displayedSessions.Enqueue(sessionId);
                }
            }
            /// <summary>
            /// Cancels the reader's current session only when the framework reports it is not
            /// ready. It then marks the running slot 1 (Ready) and frees the busy flag so queued
            /// work can proceed.
            /// </summary>
            public void cancel_session()
            {
                if (IsSimulation) return;
                if (_port.Trace) LogMfc.Debug(TAG + "..Cancel Session " + runnig_session_number.ToString());

                if (!vmc_instance.vend.is_ready()) vmc_instance.vend.session_cancel();
                if (runnig_session_number > -1) _port.connectorSessionStates[runnig_session_number].Value = 1;
                runnig_session_number = -1;

                IsInProcess = false;

            }
            /// <summary>
            /// Ends slot sessionId. If it is the running slot, the request is cancelled instead.
            /// Otherwise, when idle, a vend message carrying the slot's price, product code and
            /// quantity is sent and the slot is emptied; when busy, the index is queued. Closing an
            /// empty slot only logs.
            /// </summary>
            public void close_session(int sessionId)
            {
                if (IsSimulation) return;
                // Card data for the slot is dropped first, so onTransactionInfo can no longer
                // match this card to the slot.
                cardInfos[sessionId] = null;
                if (runnig_session_number == sessionId)
                {
                    cancel_session();
                }
                else
                {
                    vmc_vend_t.vend_session_t session = sessions[sessionId];
                    if (session != null)
                    {
                        if (session.data != null)
                        {
                            session.data = null;
                        }
                        if (!IsInProcess)
                        {
                            IsInProcess = true;
                            runnig_session_number = sessionId;
                            
                            if (_port.Trace) LogMfc.Debug(TAG + "..Close session " + sessionId.ToString());

                            // Values are read from the slot's connectors at close time, so changes
                            // made while the session ran are included in the message.
                            ushort product_code = _port.get_product_code(sessionId);
                            ushort quantity = _port.get_quantity(sessionId);
                            ushort price = _port.get_price(sessionId);

                            var session_close_msg = new com.bitmick.marshall.protocol.mdb_req_t.msg_vend_t();
                            session_close_msg.sub_command = (byte)128;
                            session_close_msg.status = (byte)0;
                            session_close_msg.item_price = price;
                            session_close_msg.item_number = product_code;
                            session_close_msg.quantity = quantity;

                            vmc_instance.link.transmit_marshall(marshall_t.mdb_req(
                                new mdb_req_t.msg_mdb_req_t((byte)(byte)mdb_req_t.mdb_message_types_e.vend, session_close_msg)));

                            
                            sessions[sessionId] = null;

                            // State 6 is Finishing in SessionStates. runnig_session_number equals
                            // sessionId here, since it was set a few lines above.
                            _port.connectorSessionActives[(int)sessionId].Value = 0;
                            _port.connectorSessionStates[runnig_session_number].Value = 6;
                        }
                        else
                        {
                            closableSessions.Enqueue(sessionId);
                        }
                        
                    }
                    else
                    {
                        if (_port.Trace) LogMfc.Debug(TAG + "..Tried to close not opended session " + sessionId.ToString());
                    }
                }
            }
            /// <summary>
            /// Logged even when Trace is off; no state changes.
            /// </summary>
            public override void onSessionTimeout(int session_id)
            {
                LogMfc.Debug(TAG + "..onSessionTimeout " + session_id.ToString());
            }
            /// <summary>
            /// Sends the close for the product-999 dummy vend with status 1 and zero price and
            /// quantity. It then calls cancel_session, which clears the busy flag set here and
            /// resets the running index. When busy, -1 is queued instead.
            /// </summary>
            public void close_session_dummy()
            {
                if (IsSimulation) return;
                if (!IsInProcess)
                {
                    IsInProcess = true;
                    runnig_session_number = -1;

                    if (_port.Trace) LogMfc.Debug(TAG + "..Close dummy session ");

                    
                    var session_close_msg = new com.bitmick.marshall.protocol.mdb_req_t.msg_vend_t();

                    session_close_msg.sub_command = (byte)128;
                    session_close_msg.status = (byte)1;
                    session_close_msg.item_price = 0;
                    session_close_msg.item_number = 999;
                    session_close_msg.quantity = 0;

                    vmc_instance.link.transmit_marshall(marshall_t.mdb_req(
                        new mdb_req_t.msg_mdb_req_t((byte)(byte)mdb_req_t.mdb_message_types_e.vend, session_close_msg)));

                    dummySession = null;
                    cancel_session();
                }
                else
                {
                    closableSessions.Enqueue(-1);
                }
            }
            
            public override void onReady(vmc_vend_t.vend_session_t session)
            {
                if (_port.Trace) LogMfc.Debug(TAG + "..onReady vend " );
            }

            /// <summary>
            /// Builds the transaction text and a card number string from the card data. With a
            /// running slot, it stores them for that slot. With no running slot, it looks the card
            /// up among the stored cardInfos to find which session the card owns.
            /// </summary>
            public override void onTransactionInfo(vmc_vend_t.vend_session_data_t data)
            {
                // Data without a transaction id or card type is ignored entirely.
                if (data.transaction_id == -1 || data.card_type == -1) return;
                string ti = string.Empty;
                string cn = string.Empty;

                ti += data.transaction_id.ToString();
                // The card number is the concatenation of the last four digits, the card BIN and
                // the reordered proprietary UID, each added only when present.
                if (data.cc_last_4_digits != null) cn += data.cc_last_4_digits;

                if (data.card_bin != null) cn += data.card_bin;

                if (data.prop_card_uid != null)
                {
                    var sb = new System.Text.StringBuilder();
                    // Reverses the UID two characters at a time: "A1B2C3" becomes "C3B2A1".
                    for (int i = data.prop_card_uid.Length-2; i >= 0; i=i-2)
                        sb.Append(data.prop_card_uid, i, 2);

                    cn += sb.ToString();
                }
                if (_port.Trace) LogMfc.Debug(TAG + "..received onTransactionInfo for session " + runnig_session_number.ToString() + "; " + ti + " ; " + cn);
                if (runnig_session_number > -1)
                {
                    _port.connectorTransactionInfos[runnig_session_number].Value = new DoubleN(ti);
                    DoubleN cnV = new DoubleN(cn);
                    // Assigned only when the value differs from the current one.
                    if (!_port.connectorCardNumbers[runnig_session_number].Value.Equals(cnV))
                        _port.connectorCardNumbers[runnig_session_number].Value = cnV;
                    // SessionOfCard is 1-based; 0 means the card owns no session.
                    _port.SessionOfCard.Value = runnig_session_number + 1;
                    cardInfos[runnig_session_number] = data;
                }
                else
                {
                    // With no running slot, the card is matched against stored card data by last
                    // four digits and proprietary UID.
                    for (int i = 0; i < cardInfos.Length; i++)
                    {
                        vmc_vend_t.vend_session_data_t cInfo = cardInfos[i];
                        if (cInfo != null && cInfo.cc_last_4_digits == data.cc_last_4_digits && cInfo.prop_card_uid == data.prop_card_uid)
                        {
                            _port.SessionOfCard.Value = i + 1;
                            break;
                        }
                    }
                    // While a dummy vend is pending, the lookup stops here. Otherwise the match is
                    // repeated and a fixed-price session is started for the owning slot, which
                    // leads to onSessionBegin with no running slot.
                    if (dummySession != null) return;
                    for (int i = 0; i < cardInfos.Length; i++)
                    {
                        vmc_vend_t.vend_session_data_t cInfo = cardInfos[i];
                        if (cInfo != null && cInfo.cc_last_4_digits == data.cc_last_4_digits && cInfo.prop_card_uid == data.prop_card_uid)
                        {
                            _port.connectorCardNumbers[i].Value = new DoubleN(cn);
                            _port.SessionOfCard.Value = i + 1;
                            vmc_instance.vend.session_start((int)(byte)vmc_vend_t.vend_session_t.vend_session_type_e.fixed_price);
                            return; 
                        }
                    }
                    // Reached only when no stored card matched.
                    _port.SessionOfCard.Value = 0;
                    

                }
                

            }
            /// <summary>
            /// With a running slot, builds that slot's vend_session_t from its connectors and
            /// requests the vend. With no running slot, requests the product-999 dummy vend
            /// instead, but only when StopWithCard is on and the card was found to own a slot;
            /// otherwise nothing is requested.
            /// </summary>
            public override void onSessionBegin(int funds_avail)
            {
                if (_port.Trace) LogMfc.Debug(TAG + "..onSessionBegin " + runnig_session_number.ToString());
                if (runnig_session_number == -1)
                {
                    if (_port.StopWithCard.Value.HasValueGT0 && _port.SessionOfCard.Value.HasValue && _port.SessionOfCard.Value.Value>0)
                    {
                        dummySession = new vmc_vend_t.vend_session_t(999,0, (byte)vmc_vend_t.vend_session_t.vend_session_type_e.fixed_price, 0);
                        vmc_instance.vend.vend_request(dummySession);

                    }
                }
                else
                {
                    ushort product_code = _port.get_product_code(runnig_session_number);
                    ushort quantity = _port.get_quantity(runnig_session_number);
                    ushort price = _port.get_price(runnig_session_number);

                    sessions[runnig_session_number] = new vmc_vend_t.vend_session_t(product_code, quantity, (byte)vmc_vend_t.vend_session_t.vend_session_type_e.fixed_price, price);

                    vmc_instance.vend.vend_request(sessions[runnig_session_number]);


                }
              
            }

            /// <summary>
            /// For a running slot, sets state 3 (CardApproved). When IgnoreAutoPPCards is on and
            /// the card has a proprietary UID, the slot is flagged and SessionActive is left as it
            /// was; otherwise SessionActive becomes 100. For the dummy vend, recognised by product
            /// code 999, the owning slot's close and the dummy close are queued, so presenting the
            /// card again ends its session. The busy flag is always released, and approval is
            /// always returned.
            /// </summary>
            public override bool onVendApproved(vmc_vend_t.vend_session_t session)
            {
                if (_port.Trace) LogMfc.Debug(TAG + "..onVendApproved " + runnig_session_number.ToString());
                if (runnig_session_number > -1)
                {
                    _port.connectorSessionStates[runnig_session_number].Value = 3;
                    if (_port.IgnoreAutoPPCards != null && _port.IgnoreAutoPPCards.Value.HasValueGT0 && session != null && session.data != null && !string.IsNullOrEmpty(session.data.prop_card_uid))
                    {
                        ignoreAutoPPCard[runnig_session_number] = true;
                    }
                    else
                    {
                        _port.connectorSessionActives[runnig_session_number].Value = 100;
                        ignoreAutoPPCard[runnig_session_number] = false;
                    }
                }
                else
                {
                    if (session != null && session.products_list[0].code == 999 && _port.StopWithCard.Value.HasValueGT0 && _port.SessionOfCard.Value.HasValue && _port.SessionOfCard.Value.Value > 0)
                    {
                            int sessionNr = (int)_port.SessionOfCard.Value.Value - 1;
                            // Order matters: the slot close is dequeued before the dummy close,
                            // one per poll.
                            closableSessions.Enqueue(sessionNr);
                            closableSessions.Enqueue(-1);
                    }
                }
                runnig_session_number = -1;
                IsInProcess = false;
                return true;
            }

            /// <summary>
            /// Marks state 4 (CardDenied) and stamps the time, so GetPortValue resets the slot
            /// after FinishSeconds. A dummy close is queued in every case.
            /// </summary>
            public override void onVendDenied(vmc_vend_t.vend_session_t session)
            {
                if (_port.Trace) LogMfc.Debug(TAG + "..onVendDenied " + runnig_session_number.ToString());
                if (runnig_session_number > -1)
                {
                    _port.connectorSessionStates[runnig_session_number].Value = 4;
                    _port.connectorSessionDeniedTimes[runnig_session_number] = DateTime.Now;
                }
                    
                closableSessions.Enqueue(-1);
                runnig_session_number = -1;
                IsInProcess = false;
            }

            /// <summary>
            /// Records the settlement as state 7 (PaymentSucceded) or 8 (PaymentFailed) and stamps
            /// the time for the delayed reset. The busy flag is released whether or not a slot was
            /// running.
            /// </summary>
            public override void onSettlement(bool success)
            {
                if (_port.Trace) LogMfc.Debug(TAG + "..onSettlement " + (success ? "Success" : "Failed"));
                if (runnig_session_number != -1)
                {
                    if (success)
                    {
                        _port.connectorSessionStates[runnig_session_number].Value = 7;
                    }
                    else
                    {
                        _port.connectorSessionStates[runnig_session_number].Value = 8;
                    }
                    _port.connectorSessionDeniedTimes[runnig_session_number] = DateTime.Now;
                    runnig_session_number = -1;
                    IsInProcess = false;

                }
                else
                {
                    IsInProcess = false;
                }
            }

            public override void onStatus(int status, byte[] extra_data)
            {
                if (_port.Trace) LogMfc.Debug(TAG + "..onStatus " + status.ToString());
            }

            /// <summary>
            /// Publishes the number of listed sessions through OpenedSessionCount. Right after
            /// start(), only the first entry is decoded to a product code. The slot whose
            /// ProductCode connector holds that code gets its session rebuilt as approved. If that
            /// slot's StartEndSession connector is not set, the session is closed right away.
            /// </summary>
            public override void onOpenedSessions(ushort[] actualSessions)
            {
                int ind, connNr;
                int counter = 0;
                for (connNr = 0; connNr < actualSessions.Length; connNr++)
                {
                    if (_starting)
                    {
                        _starting = false;
                        int prod_code = actualSessions[connNr];
                        if (connNr == 0)
                        {
                            // Worked example: with 3 entries and a first entry of 1284, 1284 - (1
                            // + 3) = 1280, and 1280 / 256 = 5 is the product code searched for.
                            prod_code -= 1 + actualSessions.Length;
                        }
                        prod_code /= 256;
                        ind = -1;
                        for (int j = 0; j < _port.connectorProductCodes.Length; j++)
                        {
                            PortConnector prodCode = _port.connectorProductCodes[j];
                            if (prodCode != null && prodCode.Value.HasValue && prodCode.Value.Value == prod_code)
                            {
                                ind = j;
                                break;
                            }
                        }
                        if (ind > -1)
                        {
                            ushort product_code = _port.get_product_code(ind);
                            ushort quantity = _port.get_quantity(ind);
                            ushort price = _port.get_price(ind);

                            sessions[ind] = new vmc_vend_t.vend_session_t(product_code, quantity, (byte)vmc_vend_t.vend_session_t.vend_session_type_e.fixed_price, price);
                            if (_port.Trace) LogMfc.Debug(TAG + "..found session " + ind.ToString() + " prod_code " + prod_code.ToString());
                            _port.connectorSessionStates[ind].Value = 3;
                            if (_port.connectorStartEndSessions[ind].Value.HasValueGT0)
                            {
                                _port.connectorSessionActives[ind].Value = 100;
                                ignoreAutoPPCard[ind] = false;

                            }
                            else
                            {
                                // The slot is switched off, so the restored session is closed;
                                // close_session either takes the busy flag or queues the index.
                                close_session(ind);
                            }

                        }

                    }
                    counter++;
                }
                // counter counts every entry, not only decoded ones, so it equals
                // actualSessions.Length.
                if (_port.Trace) LogMfc.Debug(TAG + "..Opened Sessions " + counter);
                _port.OpenedSessionCount.Value = counter;
            }

            public override void onReaderState(bool enabled)
            {
                if (_port.Trace) LogMfc.Debug(TAG + "..Reader is " + (enabled ? "on" : "off"));
            }

            public override void onRemoteVend(ushort avail_funds, ushort product_code, int options)
            {
                if (_port.Trace) LogMfc.Debug(TAG + "..onRemoteVend " + product_code + " avail " + avail_funds);
            }

            public override void onReceipt(int ereceipt_type, string data)
            {
                if (_port.Trace) LogMfc.Debug(TAG + "..Receipt " + data);
            }
            #endregion


            /// <summary>
            /// Releases both callback objects and the port reference.
            /// </summary>
            public void Dispose()
            {
                _callback.Dispose();
                _time_update.Dispose();
                _port = null;
            }
        }

        /// <summary>
        /// Link event handler that only logs, using the owner_tag set through vend_machine.TAG.
        /// </summary>
        public class vmc_link_callback : vmc_link.vmc_link_events_t, IDisposable
        {
            NayaxPortMfc _port;
            internal string owner_tag = string.Empty;


            public vmc_link_callback(NayaxPortMfc port)
            {
                _port = port;
            }

            public void onCommError()
            {
            }

            /// <summary>
            /// Logs the reader's serial number, decoded from the config bytes as ASCII and passed
            /// through StringUtils.reverse.
            /// </summary>
            public void onReady(vmc_link.vpos_config_t config)
            {
                string s = StringUtils.reverse(System.Text.Encoding.ASCII.GetString(config.vpos_serial, 0, config.vpos_serial.Length));
                if (_port.Trace) LogMfc.Debug(owner_tag + "..Reader with serial number " + s);
            }

            public void Dispose()
            {
                _port = null;
            }
        }

        /// <summary>
        /// General event handler; each event is only written to the debug log when the port's Trace
        /// is on.
        /// </summary>
        public class time_update_callback : vmc_general_t.GeneralEvents, IDisposable
        {
            NayaxPortMfc _port;
            internal string owner_tag = "TimeUpdate_";

            public time_update_callback(NayaxPortMfc port)
            {
                _port = port;
            }

            public void onDCSParamChange(int dcs_param, byte[] data)
            {
                if (_port.Trace) LogMfc.Debug(owner_tag + "..onDCSParamChange " + dcs_param + "-" + StringUtils.byteArray2String(data));
            }

            public void onTimeUpdate(byte year, byte month, byte day, byte hours, byte minutes, byte seconds)
            {
                if (_port.Trace) LogMfc.Debug(owner_tag + "..onTimeUpdate " + String.Format("Reader time {0}.{1}.{2}, {3}:{4}:{5}", day, month, year, hours, minutes, seconds));
            }

            public void onDisplayEventButtonPressed(byte button_id)
            {
                if (_port.Trace) LogMfc.Debug(owner_tag + "..onDisplayEventButtonPressed " + String.Format("Button_id: {0}", button_id));
            }

            public void onDisplayEventTextInput(String input)
            {
                if (_port.Trace) LogMfc.Debug(owner_tag + "..onDisplayEventTextInput " + String.Format("Input: {0}", input));
            }

            public void onTransferData(byte[] data)
            {
                if (_port.Trace) LogMfc.Debug(owner_tag + "..onTransferData " + String.Format("Length: {0}", data.Length));
            }

            public void Dispose()
            {
                _port = null;
            }
        }

        /// <summary>
        /// Names for the numbers written to the SessionState connectors; the code writes 1 to 8,
        /// from Ready through PaymentFailed.
        /// </summary>
        public enum SessionStates : byte 
        {
            Init = 0,
            Ready,
            WaitingForCard,
            CardApproved,
            CardDenied,
            Running,
            Finishing,
            PaymentSucceded,
            PaymentFailed,
            Error
        };
        /// <summary>
        /// Values for the MachineType connector, whose limits are 0 to 16; the value is copied into
        /// vmc_config.machine_type.
        /// </summary>
        public enum MachineTypes : byte
        {
            machine_type_none = (byte)0, //< machine type not defined </summary>
            machine_type_type_reserved = (byte)1, //< reserved </summary>
            machine_type_type_card_reader = (byte)2, //< type indicates that card reader features will be supported </summary>
            machine_type_type_photo_booth = (byte)3, //< type indicates photo booth </summary>
            machine_type_type_default = (byte)4, //< type indicates default machine type </summary>
            machine_type_type_beverage = (byte)5, //< type indicates beverage machine </summary>
            machine_type_type_water_filling = (byte)6, //< type indicates water filling station </summary>
            machine_type_type_locker = (byte)7, //< type indicates lockers machine </summary>
            machine_type_type_retail = (byte)8, //< type indicates retail machine </summary>
            machine_type_type_laundry_machine = (byte)9, //< type indicates laundry machine </summary>
            machine_type_type_ev_charger = (byte)11, //< type indicates EV Charger machine </summary>
            machine_type_type_paymarket = (byte)12, //< type indicates Paymarket machine </summary>
            machine_type_type_money = (byte)16 //< type indicates Money ( Exchange ) machine </summary>
        }

        public const int card_type_unknown_e = 0;
        public const int card_type_proprietary_e = 1;
        public const int card_type_visa_e = 2;
        public const int card_type_mastercard_e = 3;
        public const int card_type_china_union_pay_e = 4;
        public const int card_type_maestro_e = 5;
        public const int card_type_interac_e = 6;
        public const int card_type_monyx_card_e = 7;

        public const int card_entry_type_msr_swipe_e = 1;
        public const int card_entry_type_contactless_e = 2;
        public const int card_entry_type_contact_e = 3;
        public const int card_entry_type_mifare_e = 4;
        public const int card_entry_type_hid_e = 5;
        public const int card_entry_type_nfc_e = 6;
        public const int card_entry_type_cnous_e = 7;
        public const int card_entry_type_keypad_e = 8;

        #endregion

        #region Port Definitionen (Connectors etc.)
        /// <summary>
        /// The port's only vend_machine. It is created in setDefaults and kept in simulation until
        /// SchemaStarted finds matching hardware.
        /// </summary>
        vend_machine eut;
        public PortConnector Reconnect;
        public PortConnector MachineType;
        public PortConnector OpenedSessionCount;
        public PortConnector SwVersion;
        public PortConnector IsReady;
        public PortConnector ReaderEnabled;

        public PortConnector CancelSession;
        public PortConnector FinishSeconds;
        public PortConnector StopWithCard;
        public PortConnector SessionOfCard;
        public PortConnector IgnoreAutoPPCards;
        public PortConnector SerialNumber;


        /// <summary>
        /// Per-session connector arrays, sized to ConnectorCount by ManageMultiPortConnector. Index
        /// i in each array belongs to the same slot as eut.sessions[i].
        /// </summary>
        PortConnector[] connectorStartEndSessions = new PortConnector[0];
        PortConnector[] connectorqQuantity = new PortConnector[0];
        PortConnector[] connectorProductCodes = new PortConnector[0];
        PortConnector[] connectorPrice = new PortConnector[0];
        PortConnector[] connectorSessionStates = new PortConnector[0];
        PortConnector[] connectorTransactionInfos = new PortConnector[0];
        PortConnector[] connectorSessionActives = new PortConnector[0];
        PortConnector[] connectorCardNumbers = new PortConnector[0];

        /// store the time of session denial, so that we delete the session after
        /// some given time
        internal DateTime[] connectorSessionDeniedTimes = new DateTime[16];
        #endregion

        /// <summary>
        /// Mit diesem Konstruktor wird die Port-Instanz Class erstellt
        ///  Überladung 1
        /// </summary>
        /// <param name="parent">Parent - Objekt, meist das Modul selbst</param>
        /// <param name="iMAddress">HW-Adresse</param>
        public NayaxPortMfc(AnyModulMfc parent, ushort iMAddress, PortTypes portType)
            : base(parent, iMAddress, portType)
        {
            // setDefaults builds all fixed connectors and the vend_machine, so each constructor
            // calls it.
            setDefaults();
        }

        /// <summary>
        /// Mit diesem Konstruktor wird die Port-Instanz Class erstellt
        ///  Überladung 2
        /// </summary>
        /// <param name="parent">Parent - Objekt, meist das Modul selbst</param>
        /// <param name="iMAddress">HW-Adresse</param>
        public NayaxPortMfc(AnyModulMfc parent, ushort iMAddress)
            : base(parent, iMAddress, PortTypes.Nayax)
        {
            setDefaults();
        }

        #region Konstruktoren für FB-Ports

        /// <summary>
        /// Mit diesem Konstruktor wird die Port-Instanz Class für ein FBDevice erstellt
        ///  Überladung 1
        /// </summary>
        /// <param name="fb">FB-Objekt, Bei FB-Ports ist der FB der Modulersatz</param>
        /// <param name="iFBAddress">HW-Adresse, ganz wichtig bei FB (FB-Adresse=Modul-HW-Adresse)</param>
        public NayaxPortMfc(FunctionBlockMfc fb, ushort iFBAddress)
            : base(fb, iFBAddress, PortTypes.Nayax)
        {
            setDefaults();
        }

        /// <summary>
        /// Mit diesem Konstruktor wird die Port-Instanz Class für ein FBDevice erstellt
        ///  Überladung 2
        /// </summary>
        /// <param name="fb">FB-Objekt, Bei FB-Ports ist der FB der Modulersatz</param>
        /// <param name="iFBAddress">HW-Adresse, ganz wichtig bei FB (FB-Adresse=Modul-HW-Adresse)</param>
        /// <param name="portType">Spezialsfälle, z.B. Collect-Ports</param>
        public NayaxPortMfc(FunctionBlockMfc fb, ushort iFBAddress, PortTypes portType)
            : base(fb, iFBAddress, portType)
        {
            setDefaults();
        }

        #endregion

        #region Methoden des Port-Objektes

        /// <summary>
        /// Creates the fixed connectors, hooks connector-count changes, and builds the vend_machine
        /// with a fixed reader configuration, starting in simulation.
        /// </summary>
        void setDefaults()
        {
            #region Pflichteigenschaften
            GetValueInterval = 1;
            CanChangeConfig = true;
            ConfigType = 0;
            Current = createBoolConnector((byte)Connectors.Current);

            MachineType = createBoolConnector2Flash((byte)Connectors.MachineType, 0, 16, 0);
            FinishSeconds = createBoolConnector2Flash((byte)Connectors.FinishSeconds, 0, 1000, 0);
            // FinishSeconds defaults to 15: the delay before a denied or settled slot is reset to
            // Ready.
            FinishSeconds.Value = 15;
            StopWithCard = createBoolConnector2Flash((byte)Connectors.StopWithCard);
            IgnoreAutoPPCards = createBoolConnector2Flash((byte)Connectors.IgnoreAutoPPCards);

            ReaderEnabled = createBoolConnector((byte)Connectors.ReaderEnabled);
            OpenedSessionCount = createBoolConnector((byte)Connectors.OpenedSessionCount, 0, 16, 0);
            SwVersion = createTextConnector((byte)Connectors.SwVersion);

            SessionOfCard = createBoolConnector((byte)Connectors.SessionOfCard, 0, 16, 0);
           

            Reconnect = createBoolConnectorWithCommandable((byte)Connectors.Reconnect);
            CancelSession = createBoolConnectorWithCommandable((byte)Connectors.CancelSession);

            // SerialNumber exists only for schema version 28 or later, and each later use checks
            // it for null.
            if (FunctionBlock != null && FunctionBlock.Schema != null && FunctionBlock.Schema.VersionNumber >= 28)
            {
                SerialNumber = createTextConnector((byte)Connectors.SerialNumber);
            }




            #endregion

            #region Schema-Changed Event-Methode und CusotmConnectors konfigurieren
            // The handler is attached before ConnectorCount is assigned. eut is still null at this
            // point, which is why the handler checks it before sizing the session arrays.
            ConnectorCountChanged += new RssEventHandler(NayaxPortMfc_ConnectorCountChanged);
            ConnectorCount = 1;
            #endregion

            var a = new vmc_configuration
            {
                model = "Lorralor v5",
                serial = "Lorralor #00001",
                sw_ver = vmc_framework.version,
                multi_vend_support = false,
                reader_always_on = false,
                always_idle = false,
                vend_denied_policy = (byte)vmc_configuration.vend_denied_policy_e.none,
                mag_card_approved_by_vmc_support = false,
                mifare_approved_by_vmc_support = false,
                dump_packets_level = (byte)vmc_configuration.dump_packets_level_e.disabled
            };
            // eut starts in simulation; SchemaStarted switches to the real reader only when the
            // module and COM port match.
            eut = new vend_machine(a, this);
            eut.IsSimulation = true;
        }


        /// <summary>
        /// Disposes every fixed and per-session connector, then eut, then the base port.
        /// </summary>
        public override void Dispose()
        {
            ConnectorCountChanged -= new RssEventHandler(NayaxPortMfc_ConnectorCountChanged);
            DisposeConnector(ref MachineType);
            DisposeConnector(ref OpenedSessionCount);
            DisposeConnector(ref ReaderEnabled);
            DisposeConnector(ref SwVersion);
            DisposeConnector(ref Reconnect);
            DisposeConnector(ref CancelSession);
            DisposeConnector(ref StopWithCard);
            DisposeConnector(ref IgnoreAutoPPCards);
            DisposeConnector(ref SessionOfCard);
            DisposeConnector(ref SerialNumber);
            DisposeConnectors(connectorStartEndSessions);
            DisposeConnectors(connectorqQuantity);
            DisposeConnectors(connectorProductCodes);
            DisposeConnectors(connectorPrice);
            DisposeConnectors(connectorSessionActives);
            DisposeConnectors(connectorCardNumbers);
            DisposeConnectors(connectorSessionStates);
            DisposeConnectors(connectorTransactionInfos);

            eut.Dispose();
            base.Dispose();
        }

        #region CustomConnector creation methods
        /// <summary>
        /// Fixed-connector factories. The Bool variants start at 0. The overloads that take min,
        /// max and decimals create Number connectors with fixed limits, whatever their names say.
        /// The 2Flash variants set Send2Flash, and the Commandable variants pass true as the third
        /// constructor argument.
        /// </summary>
        PortConnector createBoolConnector(byte ConId)
        {
            PortConnector c = new PortConnector(this, ConId, false, true, PortConnectorValueTypes.Bool);
            c.CanChangeLimits = false;
            c.Value = 0d;
            c.CanSend2Flash = false;
            ConnectorList.Add(c);
            return c;
        }
        PortConnector createBoolConnector2Flash(byte ConId)
        {
            PortConnector c = new PortConnector(this, ConId, false, false, PortConnectorValueTypes.Bool);
            c.CanChangeLimits = false;
            c.Value = 0d;
            c.Send2Flash = true;
            ConnectorList.Add(c);
            return c;
        }
        PortConnector createBoolConnectorWithCommandable(byte ConId)
        {
            PortConnector c = new PortConnector(this, ConId, true, false, PortConnectorValueTypes.Bool);
            c.CanChangeLimits = false;
            c.Value = 0d;
            ConnectorList.Add(c);
            return c;
        }

        PortConnector createTextConnector(byte ConId)
        {
            PortConnector c = new PortConnector(this, ConId, false, true, PortConnectorValueTypes.Text);
            c.CanChangeLimits = false;
            ConnectorList.Add(c);
            return c;
        }

        /// <summary>
        /// Number connector with limits min to max and decPla decimals; for example,
        /// OpenedSessionCount runs from 0 to 16.
        /// </summary>
        PortConnector createBoolConnector(byte ConId, double min, double max, byte decPla) 
        {
            PortConnector c = new PortConnector(this, ConId, false, true, PortConnectorValueTypes.Number);
            c.SetValueTypeOrLimits(PortConnectorValueTypes.Number, min, max, decPla, true);
            c.CanChangeLimits = false;
            ConnectorList.Add(c);
            return c;
        }
        PortConnector createBoolConnector2Flash(byte ConId, double min, double max, byte decPla)
        {
            PortConnector c = new PortConnector(this, ConId, false, false, PortConnectorValueTypes.Number);
            c.SetValueTypeOrLimits(PortConnectorValueTypes.Number, min, max, decPla, true);
            c.CanChangeLimits = false;
            c.Send2Flash = true;
            ConnectorList.Add(c);
            return c;
        }
        PortConnector createBoolConnectorWithCommandable(byte ConId, double min, double max, byte decPla)
        {
            PortConnector c = new PortConnector(this, ConId, true, false, PortConnectorValueTypes.Number);
            c.SetValueTypeOrLimits(PortConnectorValueTypes.Number, min, max, decPla, true);
            c.CanChangeLimits = false;
            ConnectorList.Add(c);
            return c;
        }
        #endregion

        /// <summary>
        /// Resizes all eight per-session connector arrays to the new ConnectorCount, then replaces
        /// eut.sessions and eut.cardInfos with empty arrays of that size. With the reader online,
        /// the vend machine is stopped before the swap and restarted after it; otherwise only the
        /// arrays are replaced.
        /// </summary>
        void NayaxPortMfc_ConnectorCountChanged(object o)
        {
            #region Anpassung der dynamischen Connector

            ManageMultiPortConnector(
                ref connectorStartEndSessions,
                general_connector_creation);

            ManageMultiPortConnector(
                ref connectorSessionActives,
                general_connector_creation_session_active);

            ManageMultiPortConnector(
                ref connectorqQuantity,
                general_connector_creation_quantity);

            ManageMultiPortConnector(
                ref connectorPrice,
                general_connector_creation_money);

            ManageMultiPortConnector(
                ref connectorProductCodes,
                general_connector_creation_productcode);

            ManageMultiPortConnector(
                ref connectorSessionStates,
                general_connector_creation_state);

            ManageMultiPortConnector(
                ref connectorTransactionInfos,
                general_connector_creation_text);

            ManageMultiPortConnector(
                ref connectorCardNumbers,
                general_connector_creation_card_number);
            #endregion

            if (IsDeviceOnline())
            {
                eut.stop();
                eut.sessions = new vmc_vend_t.vend_session_t[ConnectorCount];
                eut.cardInfos = new vmc_vend_t.vend_session_data_t[ConnectorCount];
                eut.start();
            }
            else
            {
                if (eut != null)
                {
                    eut.sessions = new vmc_vend_t.vend_session_t[ConnectorCount];
                    eut.cardInfos = new vmc_vend_t.vend_session_data_t[ConnectorCount];
                };
            }
        }

        /// <summary>
        /// StartEndSession connector for a slot: ID 32 + index, a Bool written from outside, whose
        /// writes start or close the slot.
        /// </summary>
        PortConnector general_connector_creation(int index)
        {
            PortConnector connector = new PortConnector(
                this,
                (byte)((byte)Connectors.StartEndSession + index), true,
                false, PortConnectorValueTypes.Bool);

            return connector;
        }

        PortConnector general_connector_creation_session_active(int index)
        {
            PortConnector connector = new PortConnector(
                this,
                (byte)((byte)Connectors.SessionActive + index), false,
                true, PortConnectorValueTypes.Bool);

            return connector;
        }

        PortConnector general_connector_creation_quantity(int index)
        {
            PortConnector connector = new PortConnector(
                this,
                (byte)((byte)Connectors.Quantity + index), true,
                false, PortConnectorValueTypes.Number);

            connector.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0d, 2147483647d, 0, true);
            return connector;
        }

        /// <summary>
        /// Price connector with two decimals; get_price scales it to an integer, so 1.50 is sent as
        /// 150.
        /// </summary>
        PortConnector general_connector_creation_money(int index)
        {
            PortConnector connector = new PortConnector(
                this,
                (byte)((byte)Connectors.Price + index), true,
                false, PortConnectorValueTypes.Number);

            connector.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0d, 2147483647d, 2, true);
            return connector;
        }

        /// <summary>
        /// When this has no value, get_product_code falls back to the slot index.
        /// </summary>
        PortConnector general_connector_creation_productcode(int index)
        {
            PortConnector connector = new PortConnector(
                this,
                (byte)((byte)Connectors.ProductCode + index), false,
                false, PortConnectorValueTypes.Number);

            connector.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0d, 2147483647d, 0, true);
            return connector;
        }

        /// <summary>
        /// SessionState connector for a slot, written only by the vend callbacks and by the reset
        /// paths in the port.
        /// </summary>
        PortConnector general_connector_creation_state(int index)
        {
            PortConnector connector = new PortConnector(
                this,
                (byte)((byte)Connectors.SessionState + index), false,
                true, PortConnectorValueTypes.Number);

            connector.SetValueTypeOrLimits(PortConnectorValueTypes.Number, 0d, 7d, 0, true);
            return connector;
        }

        PortConnector general_connector_creation_text(int index)
        {
            PortConnector connector = new PortConnector(
                this,
                (byte)((byte)Connectors.TransactionInfo + index), false,
                true, PortConnectorValueTypes.Text);

            return connector;

        }

        /// <summary>
        /// Card number connector; unlike the other per-session connectors, it sets
        /// SignalUnchangedValues.
        /// </summary>
        PortConnector general_connector_creation_card_number(int index)
        {
            PortConnector connector = new PortConnector(
                this,
                (byte)((byte)Connectors.CardNumber + index), false,
                true, PortConnectorValueTypes.Text);

            connector.SignalUnchangedValues = true;
            return connector;

        }

        #region Zeit / Takt Events

        /// <summary>
        /// Clears connector values, then copies MachineType, Trace and StopWithCard into the reader
        /// configuration and sizes the session arrays. Multi-session and non-final price support
        /// are turned on only when more than one slot exists.
        /// </summary>
        public override void SchemaStarted()
        {
            base.SchemaStarted();
            ClearFields();
            if (eut!=null)
            {
                var c = eut.vmc_config;
                c.machine_type = MachineType.Value.HasValue?(int)MachineType.Value.Value:0;
                bool mult = ConnectorCount>1;
                c.multi_session_support = mult;
                c.price_not_final_support = mult;
                eut.sessions = new vmc_vend_t.vend_session_t[ConnectorCount];
                eut.cardInfos = new vmc_vend_t.vend_session_data_t[ConnectorCount];

                c.debug = Trace;
                if (StopWithCard != null && StopWithCard.Value.HasValueGT0) c.reader_always_on = true;
                else c.reader_always_on = false;

                // Only module type 108 with the dedicated COM port type leaves simulation. The COM
                // name and baud rate come from its connection settings before the reader is
                // started.
                if (Modul != null && Modul.ModulType == 108 && Modul.ComPort != null && Modul.ComPort is NayaxComPort)
                {
                    eut.IsSimulation = false;
                    string comx = Modul.ComPort.ConnectInfo.GetStringSetting(Communication.Interfaces.InterfaceSettingIndex.COM);
                    int baud = Modul.ComPort.ConnectInfo.GetIntSetting(Communication.Interfaces.InterfaceSettingIndex.BaudRate, int.MinValue);
                    c.port_vpos = comx;
                    c.port_vpos_baud = baud;

                    eut.TAG = "Nayax (v" + c.port_vpos + ") : ";
                    eut.start();
                    // Every slot shows state 1 (Ready) once the reader has been started.
                    for (int i = 0; i < connectorSessionStates.Length; i++)
                    {
                        connectorSessionStates[i].Value = 1d;
                    }
                }
                else
                {
                    eut.IsSimulation = true;
                }
                SwVersion.Value = new DoubleN(eut.vmc_config.sw_ver);
            }
        }

        /// <summary>
        /// Resets status and per-session connectors and sets every denial time to
        /// DateTime.MaxValue, which GetPortValue treats as no pending reset.
        /// </summary>
        void ClearFields()
        {
            Current.Value = 0;
            OpenedSessionCount.Value = 0;
            ReaderEnabled.Value = 0;
            for (int i = 0; i < connectorSessionStates.Length; i++)
            {
                connectorSessionStates[i].Value = 0;
                connectorCardNumbers[i].Value = new DoubleN(string.Empty);
                connectorTransactionInfos[i].Value = new DoubleN(string.Empty);
                connectorSessionActives[i].Value = 0;
            }
            for (int i = 0; i < connectorSessionDeniedTimes.Length; i++)
            {
                connectorSessionDeniedTimes[i] = DateTime.MaxValue;
            }
        }

        public override void SchemaStopping()
        {
            base.SchemaStopping();
            if (eut != null)
                eut.stop();
        }

        /// <summary>
        /// Under the port monitor, enabling starts the vend machine, while disabling stops it and
        /// clears the connectors.
        /// </summary>
        public override void OnFreigabeChanged()
        {
            PortMonitorEnter();
            try
            {
                base.OnFreigabeChanged();
                if (FreigabeEuI)
                {
                    if (eut!=null)
                    eut.start();
                }
                else
                {
                    if (eut != null)
                    {
                        eut.stop();
                        ClearFields();
                    }
                }
            }
            finally
            {
                PortMonitorExit();
            }
        }

        /// <summary>
        /// Also true in simulation, since is_ready reports true there.
        /// </summary>
        bool IsDeviceOnline()
        {
            return eut != null && eut.is_ready();
        }

        /// <summary>
        /// Periodic poll under the port monitor. It returns false when the port is not enabled and
        /// true at once in simulation. Otherwise it replays at most one queued request when idle
        /// and the link is ready. It then updates link and reader status, fills in the serial
        /// number once, and requests session status. Finally it resets slots whose denial or
        /// settlement is older than FinishSeconds.
        /// </summary>
        public override bool GetPortValue()
        {
            PortMonitorEnter();
            try
            {
                #region Simulation
                if (!FreigabeEIC) return false;
                if (eut.IsSimulation)
                {
                    return true;
                }

                #endregion
                if (!eut.IsInProcess)
                {
                    // Closes take priority over starts; -1 in the close queue means the dummy
                    // session.
                    if (eut.closableSessions.Count > 0 && eut.vmc_instance.link.is_ready())
                    {
                        int v = (int)eut.closableSessions.Dequeue();
                        if (v == -1)
                        {
                            eut.close_session_dummy();
                        }
                        else
                        {
                            eut.close_session(v);
                        }
                    }
                    else if (eut.displayedSessions.Count > 0 && eut.vmc_instance.link.is_ready())
                    {
                        int e = (int)eut.displayedSessions.Dequeue();
                        eut.start_session(e, 0);
                    }
                }
                if (vmc_framework.getInstance().link.is_ready())
                {
                    Current.Value = 100;
                    if (SerialNumber != null)
                    {
                        DoubleN serNr = SerialNumber.Value;
                        // The serial number is read only while the connector has no value. Losing
                        // the link sets it to null, so it is read again after reconnecting.
                        if (!serNr.HasValue)
                        {
                            string s = string.Empty;
                            try
                            {
                                byte[] toDecode_byte = eut.vmc_instance.link.config.vpos_serial;
                                // Each byte is inserted at the front, reversing the order: the
                                // bytes for "321" yield "123". An exception leaves the text built
                                // so far.
                                for (int i = 0; i < toDecode_byte.Length; i++)
                                {
                                    
                                    s = s.Insert(0, System.Text.Encoding.UTF8.GetString(toDecode_byte, i, 1));
                                }


                            }
                            catch (Exception)
                            {
                            }
                            SerialNumber.Value = new DoubleN(s);
                        }
                    }
                }
                else
                {
                    Current.Value = 0;

                    if (SerialNumber != null)
                        SerialNumber.Value = null;
                }


                if (eut.is_ready())
                {
                    ReaderEnabled.Value = 100;
                }
                else
                {
                    ReaderEnabled.Value = 0;
                }
                get_opened_sessions();
                // Example: a slot denied at 10:00:00 with FinishSeconds 15 is reset on the first
                // poll after 10:00:15. Its texts are cleared, its state goes back to 1, and its
                // time is set to MaxValue so it is not reset again.
                for (int i = 0; i < connectorSessionDeniedTimes.Length; i++)
                {
                    DoubleN s = FinishSeconds.Value;
                    if (s.HasValue && connectorSessionDeniedTimes[i] < DateTime.MaxValue && connectorSessionDeniedTimes[i].AddSeconds(s.Value) < DateTime.Now)
                    {
                        connectorTransactionInfos[i].Value = new DoubleN(string.Empty);
                        connectorCardNumbers[i].Value = new DoubleN(string.Empty);
                        connectorSessionStates[i].Value = 1;
                        connectorSessionDeniedTimes[i] = DateTime.MaxValue;
                    }
                }
                return true;
            }
            finally
            {
                PortMonitorExit();
            }
        }

        #endregion

        /// <summary>
        /// Dispatches connector writes. StartEndSession starts a slot on a value above 0 and closes
        /// it on 0. CancelSession above 0 cancels. MachineType is copied into the config. Reconnect
        /// at its maximum stops and restarts the reader. StopWithCard switches the reader's
        /// always-on mode. Exceptions are reported through MsgMfc rather than rethrown.
        /// </summary>
        public override void ConnectorValueChanged(PortConnector connector)
        {
            PortMonitorEnter();
            try 
            {
                base.ConnectorValueChanged(connector);
                //start or end session
                if (connector.ConID >= 32 && connector.ConID < 32 + 16) // connectorStartEndSessions
                {
                    // Slot index from the ID, so ID 35 is slot 3; a null value does nothing.
                    int v = connector.ConID - 32;
                    if (connector.Value.HasValueGT0)
                        start_session(v);
                    else if (connector.Value.HasValue)
                        close_session(v);
                }
                else if (ReferenceEquals(connector, CancelSession))
                {
                    if (connector.Value.HasValueGT0) cancel_session();
                }
                else if (ReferenceEquals(connector, MachineType))
                {
                    eut.vmc_config.machine_type = MachineType.Value.HasValue ? (int)MachineType.Value.Value : 0;
                }
                else if (ReferenceEquals(connector, Reconnect))
                {
                    if (Reconnect.Value.HasValue && Reconnect.Value == Reconnect.Max)
                    {
                        if (eut != null)
                        {
                            eut.stop();
                            // Short pause between stopping and starting the reader.
                            System.Threading.Thread.Sleep(100);
                            eut.start();
                        }
                    }
                }
                else if (ReferenceEquals(connector, StopWithCard))
                {
                    if (connector.Value.HasValueGT0)
                        set_reader_always_on(true);
                    else
                        set_reader_always_on(false);

                }
            }
            catch (Exception e)
            {
                MsgMfc.SendCVCException(connector, e);
                
            }
            finally
            {
                PortMonitorExit();
            }
        }



        /// <summary>
        /// Also mirrored into the reader configuration's debug flag.
        /// </summary>
        public override bool Trace
        {
            get
            {
                return base.Trace;
            }
            set
            {
                base.Trace = value;
                if (eut != null && eut.vmc_config != null)
                    eut.vmc_config.debug = value;
            }
        }




        #region private functions

        /// <summary>
        /// Quantity from the slot's connector, or 0 when it has no value.
        /// </summary>
        private ushort get_quantity(int ind)
        {
            ushort quantity = 0;
            if (connectorqQuantity[ind].Value.HasValue)
                quantity = (ushort)(int)connectorqQuantity[ind].Value.Value;
            return quantity;
        }

        private ushort get_product_code(int ind)
        {
            // Defaults to the slot index, so slot 3 without a ProductCode value vends product 3.
            ushort product_code = (ushort)ind;
            if (connectorProductCodes[ind].Value.HasValue)
                product_code = (ushort)(int)connectorProductCodes[ind].Value.Value;

            return product_code;
        }

        /// <summary>
        /// Returns 0 for a slot flagged in ignoreAutoPPCard while IgnoreAutoPPCards is on.
        /// Otherwise the connector value is scaled by its decimal places, so 2.35 with 2 decimals
        /// gives 235; no value gives 0.
        /// </summary>
        private ushort get_price(int ind)
        {
            ushort price = 0;
            if (IgnoreAutoPPCards != null && IgnoreAutoPPCards.Value.HasValueGT0 && eut.ignoreAutoPPCard[ind])
                return price;
            if (connectorPrice[ind].Value.HasValue)
                price = (ushort)(connectorPrice[ind].Value.Value * Math.Pow(10d, connectorPrice[ind].DecimalPlaces));
            return price;
        }

        /// <summary>
        /// Updates the always-on flag, reapplies the whole configuration and sends a reader enable
        /// or disable request.
        /// </summary>
        private void set_reader_always_on(bool value)
        {
            if (eut != null)
            {
                byte status;
                if (value)
                {
                    eut.vmc_config.reader_always_on = true;
                    status = (byte)vmc_vend_t.vend_session_data_t.reader_state_e.enabled;
                }
                else
                {
                    eut.vmc_config.reader_always_on = false;
                    status = (byte)vmc_vend_t.vend_session_data_t.reader_state_e.disabled;
                }
                eut.vmc_instance.configure(eut.vmc_config);
                eut.vmc_instance.link.transmit_marshall(marshall_t.mdb_req(
                    mdb_req_t.reader_req(status)));
            }
        }

        /// <summary>
        /// Does nothing until the session arrays exist, which is after SchemaStarted or a
        /// connector-count change.
        /// </summary>
        private void start_session(int v)
        {
            if (eut != null)
            {
                if (eut.sessions != null)
                    eut.start_session(v, (int)(byte)vmc_vend_t.vend_session_t.vend_session_type_e.fixed_price);
            }
        }

        /// <summary>
        /// Cancels only while a request is in flight.
        /// </summary>
        private void cancel_session()
        {
            if (eut != null && eut.IsInProcess)
                eut.cancel_session();
        }

        /// <summary>
        /// Ignores slot indexes beyond the current session array.
        /// </summary>
        private void close_session(int v)
        {
            if (eut != null)
            {
                if (eut.sessions != null && eut.sessions.Length > v)
                    eut.close_session(v);
            }
        }

        private void get_opened_sessions()
        {
            if (eut != null)
            {
                // Requests session status from the reader on every poll.
                eut.vmc_instance.vend.get_session_status();
            }
        }
        void get_reader_state()
        {
            if (eut != null)
            {
                eut.vmc_instance.vend.get_reader_state();
            }
        }
        #endregion

        #region ISerializeMfc

        /// <summary>
        /// Format version written ahead of the base data. DeSerialize accepts only 1 and throws
        /// NotSupportedException for anything else.
        /// </summary>
        byte SerVersion = 1;

        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            stream.WriteByte(SerVersion);
            base.Serialize(serializer, stream);
        }
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            byte ver = (byte)stream.ReadByte();
            if (ver == 1)
                base.DeSerialize(serializer, stream);
            else
                throw new NotSupportedException("unsupported POS Ver " + ver.ToString());

        }

        #endregion

        #endregion
    }
    #endregion
}
