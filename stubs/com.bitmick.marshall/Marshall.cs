// Stands for the Nayax Marshall VMC SDK (com.bitmick.marshall): the framework singleton with its link to the reader
// (VPOS), its vend and general services, the configuration and the MDB messages the Nayax port uses. It is a billing
// service: the link to the reader never becomes ready, and every vend request is answered as denied, i.e. unpaid.
using System.Text;
using com.bitmick.marshall.models;
using com.bitmick.marshall.protocol;

namespace com.bitmick.marshall.interfaces
{
    public class lowlevel_serial
    {
    }

    public class vmc_link
    {
        public interface vmc_link_events_t
        {
            void onCommError();
            void onReady(vpos_config_t config);
        }

        public class vpos_config_t
        {
            public byte[] vpos_serial = new byte[0];
        }

        public vmc_link_events_t events;
        public vpos_config_t config = new vpos_config_t();
        private lowlevel_serial _lowlevel;

        public void set_lowlevel(lowlevel_serial lowlevel) { _lowlevel = lowlevel; }

        /// <summary>No reader answers, so the link is never ready.</summary>
        public bool is_ready() => false;

        /// <summary>Nothing is sent without a ready link.</summary>
        public bool transmit_marshall(marshall_t message) => false;
    }

    public class vmc_general_t
    {
        public interface GeneralEvents
        {
            void onDCSParamChange(int dcs_param, byte[] data);
            void onTimeUpdate(byte year, byte month, byte day, byte hours, byte minutes, byte seconds);
            void onDisplayEventButtonPressed(byte button_id);
            void onDisplayEventTextInput(string input);
            void onTransferData(byte[] data);
        }

        public GeneralEvents callbacks;

        public void register_callbacks(GeneralEvents events) { callbacks = events; }
    }

    public class vmc_framework
    {
        public const string version = "0.0-standin";
        private static readonly vmc_framework _instance = new vmc_framework();

        public readonly vmc_link link = new vmc_link();
        public readonly vmc_vend_t vend;
        public readonly vmc_general_t general = new vmc_general_t();
        public vmc_configuration configuration;
        public bool started;

        private vmc_framework() { vend = new vmc_vend_t(link); }

        public static vmc_framework getInstance() => _instance;

        public void configure(vmc_configuration config) { configuration = config; }

        public void start() { started = true; }

        public void stop() { started = false; }
    }
}

namespace com.bitmick.marshall.models
{
    public class vmc_configuration
    {
        public enum vend_denied_policy_e : byte { none, cancel_session, retry }
        public enum dump_packets_level_e : byte { disabled, errors, all }

        public string model, serial, sw_ver, port_vpos;
        public int port_vpos_baud, machine_type;
        public bool multi_vend_support, multi_session_support, price_not_final_support, reader_always_on, always_idle,
            mag_card_approved_by_vmc_support, mifare_approved_by_vmc_support, debug;
        public byte vend_denied_policy, dump_packets_level;
    }

    public class vmc_vend_t
    {
        public class product_t
        {
            public ushort code, quantity, price;
        }

        public class vend_session_data_t
        {
            public enum reader_state_e : byte { disabled, enabled }

            public long transaction_id = -1;
            public int card_type = -1;
            public string cc_last_4_digits, card_bin, prop_card_uid;
        }

        public class vend_session_t
        {
            public enum vend_session_type_e : byte { fixed_price, multi_vend, price_not_final }

            public vend_session_t(ushort code, ushort quantity, byte type, ushort price)
            {
                this.type = type;
                products_list = new[] { new product_t { code = code, quantity = quantity, price = price } };
            }

            public byte type;
            public product_t[] products_list;
            public vend_session_data_t data;
        }

        /// <summary>The events of the reader; each does nothing unless the vending machine overrides it.</summary>
        public abstract class vend_callbacks_t
        {
            public virtual void onReady(vend_session_t session) { }
            public virtual void onSessionBegin(int funds_avail) { }
            public virtual void onSessionTimeout(int session_id) { }
            public virtual void onTransactionInfo(vend_session_data_t data) { }
            public virtual bool onVendApproved(vend_session_t session) => false;
            public virtual void onVendDenied(vend_session_t session) { }
            public virtual void onSettlement(bool success) { }
            public virtual void onStatus(int status, byte[] extra_data) { }
            public virtual void onOpenedSessions(ushort[] actualSessions) { }
            public virtual void onReaderState(bool enabled) { }
            public virtual void onRemoteVend(ushort avail_funds, ushort product_code, int options) { }
            public virtual void onReceipt(int ereceipt_type, string data) { }
        }

        private readonly interfaces.vmc_link _link;
        private vend_callbacks_t _callbacks;

        public vmc_vend_t(interfaces.vmc_link link) { _link = link; }

        public void register_callbacks(vend_callbacks_t callbacks) { _callbacks = callbacks; }

        public bool is_ready() => _link.is_ready();

        /// <summary>No card is presented without a reader, so no session begins.</summary>
        public void session_start(int session_type) { }

        public void session_cancel() { }

        public void session_close(vend_session_t session) { }

        /// <summary>Nothing is paid: the request is denied.</summary>
        public void vend_request(vend_session_t session)
        {
            _callbacks?.onVendDenied(session);
        }

        public void get_session_status() { }

        public void get_reader_state() { }
    }
}

namespace com.bitmick.marshall.protocol
{
    public class mdb_req_t
    {
        public enum mdb_message_types_e : byte { reader = 0x14, vend = 0x13 }

        public class msg_vend_t
        {
            public byte sub_command, status;
            public ushort item_price, item_number, quantity;
        }

        public class msg_mdb_req_t
        {
            public msg_mdb_req_t(byte type, object message) { this.type = type; this.message = message; }

            public byte type;
            public object message;
        }

        public static msg_mdb_req_t reader_req(byte status) => new msg_mdb_req_t((byte)mdb_message_types_e.reader, status);
    }

    public class marshall_t
    {
        private marshall_t(mdb_req_t.msg_mdb_req_t request) { this.request = request; }

        public readonly mdb_req_t.msg_mdb_req_t request;

        public static marshall_t mdb_req(mdb_req_t.msg_mdb_req_t request) => new marshall_t(request);
    }
}

namespace com.bitmick.marshall.utils
{
    public static class StringUtils
    {
        public static string reverse(string text)
        {
            char[] chars = text.ToCharArray();
            System.Array.Reverse(chars);
            return new string(chars);
        }

        public static string byteArray2String(byte[] data)
        {
            var text = new StringBuilder();
            foreach (byte b in data ?? new byte[0])
                text.Append(b.ToString("X2"));
            return text.ToString();
        }
    }
}
