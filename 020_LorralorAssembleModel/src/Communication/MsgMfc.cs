using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;

namespace Lorralor.Assemble.Model.Communication
{
    /// <summary>
    /// System messages of the runtime. A message goes to the offline message pack of the sender's
    /// function block (or of the schema), and also to the online pack while the schema is online.
    /// The sender may be a connector, port, function block, module, interface or schema; any other
    /// sender, and null, stands for GlobalsMfc.Schema. Without a schema the message only goes to
    /// the debug log.
    /// </summary>
    public static partial class MsgMfc
    {
        /// <summary>
        /// While false, messages are dropped (e.g. while the designer writes many values).
        /// </summary>
        public static bool LogActive = true;

        public static MessageItem SendMessage(object sender, SystemMessageId messageId, params string[] info)
        {
            return SendResult(sender, new ResultInfo(messageId, info), false, true);
        }

        public static MessageItem SendMessage(object sender, SystemMessageId messageId, bool mustStop)
        {
            return SendResult(sender, new ResultInfo(messageId, mustStop), false, true);
        }

        public static MessageItem SendMessage(object sender, SystemMessageId messageId, string info, bool mustStop)
        {
            return SendResult(sender, new ResultInfo(messageId, info, mustStop), false, true);
        }

        public static MessageItem SendMessage(object sender, SystemMessageId messageId, string[] info, bool mustStop)
        {
            return SendResult(sender, new ResultInfo(messageId, info, mustStop), false, true);
        }

        public static MessageItem SendMessage(object sender, SystemMessageId messageId, Exception exception)
        {
            return SendMessage(sender, messageId, exception, false);
        }

        public static MessageItem SendMessage(object sender, SystemMessageId messageId, Exception exception, bool mustStop)
        {
            return SendResult(sender, new ResultInfo(exception, messageId, new string[0], mustStop), false, true);
        }

        /// <summary>
        /// A trace line: queued as a TRACE message, which the offline pack also writes to the debug
        /// log.
        /// </summary>
        public static void SendTraceMessage(object sender, string text)
        {
            SendTraceMessage(sender, text, true);
        }

        /// <summary>
        /// With queue false the line only goes to the debug log.
        /// </summary>
        public static void SendTraceMessage(object sender, string text, bool queue)
        {
            if (queue)
            {
                SendResult(sender, new ResultInfo(SystemMessageId.Trace, text), false, false);
            }
            else
            {
                LogMfc.Debug(text);
            }
        }

        public static void SendErrorMessage(object sender, string title, string text, bool mustStop)
        {
            SendResult(sender, new ResultInfo(SystemMessageId.UnkownError, new[] { title, text }, mustStop), false, true);
        }

        public static void SendExceptionMessage(object sender, string text, Exception exception)
        {
            SendResult(sender, new ResultInfo(exception, text), false, true);
        }

        /// <summary>
        /// An exception while a connector's value changed.
        /// </summary>
        public static void SendCVCException(PortConnector connector, Exception exception)
        {
            SendExceptionMessage(connector, "ConnectorValueChanged " + (connector?.Port?.Name ?? string.Empty), exception);
        }

        /// <summary>
        /// An exception while a port computed its result.
        /// </summary>
        public static void SendCRException(PortBaseMfc port, Exception exception)
        {
            SendExceptionMessage(port, "ComputeResult " + (port?.Name ?? string.Empty), exception);
        }

        /// <summary>
        /// The schema of a module or interface sender (MsgMfc.Interfaces.cs).
        /// </summary>
        static partial void SchemaOfInterfaceSender(object sender, ref SchemaMfc schema);

        public static MessageItem SendResult(object sender, ResultInfo result)
        {
            return SendResult(sender, result, false, true);
        }

        /// <summary>
        /// Queues every item of the result chain; OK and null queue nothing. trace also writes the
        /// result to the debug log, online false keeps it off the online pack. Returns the first
        /// queued offline item.
        /// </summary>
        public static MessageItem SendResult(object sender, ResultInfo result, bool trace, bool online)
        {
            if (result == null || ReferenceEquals(result, ResultInfo.OK) || !LogActive) return null;
            byte conId = 0xff;
            ushort fbAddress = 0;
            FunctionBlockMfc fb = null;
            SchemaMfc schema = null;
            switch (sender)
            {
                case PortConnector connector:
                    conId = connector.ConID;
                    sender = connector.Port;
                    break;
                default:
                    SchemaOfInterfaceSender(sender, ref schema);
                    break;
            }
            switch (sender)
            {
                case PortBaseMfc port:
                    fbAddress = port.FBAddress;
                    fb = port.FunctionBlock;
                    break;
                case FunctionBlockMfc functionBlock:
                    fb = functionBlock;
                    break;
                case SchemaMfc schemaMfc:
                    schema = schemaMfc;
                    break;
            }
            if (fb != null) schema = fb.Schema;
            if (schema == null) schema = GlobalsMfc.Schema;

            SchemaPacks packs = fb != null ? fb.Packs : schema?.Packs;
            string fbGuid = fb != null ? fb.Guid : string.Empty;
            if (trace || packs == null)
            {
                LogMfc.Debug("MsgMfc: " + result);
            }
            if (packs == null) return null;
            MessageItem[] items = packs.OfflineMessagePack.Enqueue(result, fbAddress, conId, fbGuid, 0xffff);
            if (online && schema != null && schema.IsOnline)
            {
                packs.OnlineMessagePack.Enqueue(result, fbAddress, conId, fbGuid, 0xffff);
            }
            return items != null && items.Length > 0 ? items[0] : null;
        }
    }
}
