/*
 * Answers data-client requests against a schema. Offline message or visualization packs are
 * collected by walking the function block tree depth-first into the schema's pack, then sent to
 * the data client. GetResponseTypeAndValue passes a received buffer to DecodeResponse and traces
 * ResponseType and the length of ResponseValue; the ProcessResponse methods then deserialize
 * ResponseValue. They handle a network-send write into a receive port and the protocol version
 * handshake. Every reply, including config and load results, goes through the virtual SendData,
 * which here sends nothing and returns false, so a subclass must supply the transport.
 */
using System.Linq;
using System.IO;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication
{
    public enum CommState
    {
        None,
        RequestVisualizationData,
        RequestMessageData,
        SendingConfigData
    }

    public class ProcessDataClientBase : CommBaseResponse
    {
        /// <summary>
        /// Data client passed to SendToDataClient when packs are sent; nothing in this class
        /// assigns it.
        /// </summary>
        protected IProcessDataClient PDC;
        public Connect.SchemaMfc Schema;
        /// <summary>
        /// One serializer instance is used for all pack sending and for every serialize and
        /// deserialize step in this class.
        /// </summary>
        protected SerializeMfc _serializer = new SerializeMfc(true);

        private string _MyId = "DPC";
        public string MyId
        {
            get { return _MyId; }
            set { _MyId = value; }
        }

        private bool _AppDataOnly;
        public bool AppDataOnly
        {
            get { return _AppDataOnly; }
            set { _AppDataOnly = value; }
        }

        public ProcessDataClientBase()
        {
        }

        /// <summary>
        /// Fills the schema's OfflineMessagePack from the whole function block tree, then sends it
        /// with mpMCF as the before-commit callback.
        /// </summary>
        protected void SendMessageData(MessagePack.BeforeCommitFunctionDelegate mpMCF)
        {
            MessagePack MyPack = Schema.Packs.OfflineMessagePack;
            _SendMessageData(MyPack, Schema.FunctionBlock);
            MyPack.SendToDataClient(_serializer, PDC, string.Empty, mpMCF);
        }

        /// <summary>
        /// Appends a block's own messages before recursing into its children in list order, so a
        /// parent's messages precede its children's. ThreadManager.Wait4Single runs after the
        /// append and after each child.
        /// </summary>
        private void _SendMessageData(BasePack MyPack, FunctionBlockMfc MyFunctionBlock)
        {
            MyPack.Append(MyFunctionBlock.Packs.OfflineMessagePack);
            ThreadManager.Wait4Single();
            for (int i = 0, c = MyFunctionBlock.FunctionBlockList.Count; i < c; i++)
            {
                FunctionBlockMfc childFB = MyFunctionBlock.FunctionBlockList.Values[i];
                _SendMessageData(MyPack, childFB);
                ThreadManager.Wait4Single();
            }
        }

        /// <summary>
        /// Same tree walk as SendMessageData but for visualization, sent with
        /// MessageType.Visualization.
        /// </summary>
        protected void SendOfflineVisualizationData(DataPack.BeforeCommitFunctionDelegate bcf, bool appOnly)
        {
            DataPack MyPack = Schema.Packs.OfflineVisualizationPack;
            _SendOfflineVisualizationData(MyPack, Schema.FunctionBlock, appOnly);
            MyPack.SendToDataClient(MessageType.Visualization, _serializer, PDC, string.Empty, bcf);
        }

        private void _SendOfflineVisualizationData(BasePack MyPack, FunctionBlockMfc MyFunctionBlock, bool appOnly)
        {
            // Each block refreshes its offline visualization for appOnly before its pack is
            // appended.
            MyFunctionBlock.GetVisualOffline(appOnly);
            MyPack.Append(MyFunctionBlock.Packs.OfflineVisualizationPack);
            ThreadManager.Wait4Single();
            for (int i = 0, c = MyFunctionBlock.FunctionBlockList.Count; i < c; i++)
            {
                FunctionBlockMfc childFB = MyFunctionBlock.FunctionBlockList.Values[i];
                _SendOfflineVisualizationData(MyPack, childFB, appOnly);
                ThreadManager.Wait4Single();
            }
        }

        public bool IsFirstVisualizationRequest;

        /// <summary>
        /// Every reply in this class passes through here; without an override none reaches the
        /// client and the result is always false.
        /// </summary>
        public virtual bool SendData(MessageType type, byte[] dataBytes)
        {
            return false;
        }

        public virtual void SendDisconnect()
        {
        }

        public void GetResponseTypeAndValue(byte[] buffer)
        {
            ThreadManager.Wait4Single();
            DecodeResponse(buffer);
            if (Trace)
            {
                MsgMfc.SendTraceMessage(Schema, MyId + ":ResponseType:" + ResponseType.ToString() + ", Length:" + ResponseValue.Length.ToString());
            }
        }


        /// <summary>
        /// Reads a NetSndItem from ResponseValue. With no schema or a stopped one it replies
        /// SchemaNotRunningResponse with an empty payload. Otherwise it looks up the receive port
        /// by name and hint, and writes the value only if the port exists and FreigabeEuI is true.
        /// Success or failure depends only on hasPortsList: a missing or blocked port with a port
        /// list still yields NetSndSuccessResponse carrying the re-serialized item.
        /// </summary>
        protected void ProcessResponseNetSnd()
        {
            NetSndItem nsi = new NetSndItem();
            using (MemoryStream r = new MemoryStream(ResponseValue))
                nsi.DeSerialize(_serializer, r);
            if (Schema == null || Schema.IsRunning == false)
            {
                if(Trace || nsi.Trace)MsgMfc.SendTraceMessage(Schema, MyId + ":Schema is not running");
                SendData(MessageType.SchemaNotRunningResponse, new byte[0]);
                return;
            }
            if(Trace)MsgMfc.SendTraceMessage(Schema, MyId + ":processing network snd receive");
            bool hasPortsList = false;
            ReceivePort trp = nsi.NetRcvPort;
            PortBaseMfc myRecievePort = Schema.NetRcvPorts.FindNameHinted(trp.Name, ref trp.Hint, ref hasPortsList);
            bool trace = false;
            
            if (myRecievePort != null && myRecievePort.FreigabeEuI)
            {
                myRecievePort.Current.Value = nsi.Value;
                trace = myRecievePort.Trace;
            }

            if (Trace || nsi.Trace | trace)
            {
                MsgMfc.SendTraceMessage(Schema, MyId + ":NetSndItem:" + nsi.Value + ",Port:" + trp.Name + ",Hint:" + trp.Hint);
            }

            if (hasPortsList)
            {
                if (Trace || nsi.Trace | trace)
                {
                    MsgMfc.SendTraceMessage(Schema, MyId + ":NetSndSuccess");
                }
                using(MemoryStream sms = new MemoryStream())
                {
                    nsi.Serialize(_serializer, sms);
                    SendData(MessageType.NetSndSuccessResponse, sms.ToArray());
                }
            }
            else
            {
                if ((Trace || nsi.Trace) | trace)
                {
                    MsgMfc.SendTraceMessage(Schema, MyId + ":NetSndFailure");
                }
                SendData(MessageType.NetSndFailureResponse, new byte[0]);
            }
        }

        /// <summary>
        /// Reads the requested version. If SetUseVersion rejects it, message DataProcessSch4800 is
        /// logged with that number, an empty CommVersionResponse is sent and false returned.
        /// Because the stream wraps ResponseValue, rewinding and writing UseVersion overwrites the
        /// start of that buffer, and the reply keeps the request's length.
        /// </summary>
        protected bool ProcessResponseComVersionRequest()
        {
            if (Trace)
            {
                MsgMfc.SendTraceMessage(Schema, MyId + ":Processing protocol version request");
            }
            using (MemoryStream ms = new MemoryStream(ResponseValue))
            {
                uint version = _serializer.DeSerializeCount(ms);
                if (!SetUseVersion(version))
                {
                    MsgMfc.SendMessage(this.Schema, SystemMessageId.DataProcessSch4800, new string[] { version.ToString() });
                    SendData(MessageType.CommVersionResponse, new byte[0]);
                    return false;
                }
                ms.Position = 0;
                _serializer.SerializeCount(ms, UseVersion);
                if (Trace)
                {
                    MsgMfc.SendTraceMessage(Schema, MyId + ": useversion:" + UseVersion.ToString());
                }
                SendData(MessageType.CommVersionResponse, ms.ToArray());
                return true;
            }
        }

        /// <summary>
        /// Both outcomes use ConfigSuccessResponse; only the single payload byte differs, 1 for
        /// success and 0 for failure.
        /// </summary>
        protected virtual void SendConfigResult(bool success)
        {
            if (success)
            {
                SendData(MessageType.ConfigSuccessResponse, new byte[] { (byte)1 });
            }
            else
            {
                SendData(MessageType.ConfigSuccessResponse, new byte[] { (byte)0 });
            }
        }

        /// <summary>
        /// One payload byte with LoadAnswer: 1 for success, 0 for failure.
        /// </summary>
        public virtual void SendLoadAnswer(bool success)
        {
            if (success)
            {
                SendData(MessageType.LoadAnswer, new byte[] { 1 });
            }
            else
            {
                SendData(MessageType.LoadAnswer, new byte[] { 0 });
            }
        }
    }
}
