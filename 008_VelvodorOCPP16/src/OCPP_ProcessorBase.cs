using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Velvodor.OCPP16
{
    /// <summary>
    /// The transport of one connection: it hands the received frames to its charging point and sends
    /// the replies and the queued frames.
    /// </summary>
    public abstract class OCPP_ProcessorBase : IDisposable
    {
        public virtual string JSON2String(JArray json, JsonConverter[] converters)
        {
            return json.ToString(Formatting.None, converters ?? new JsonConverter[0]);
        }

        /// <summary>
        /// The text to send back for a received frame: the charging point's reply, or a CallError for
        /// a call that nothing answered or forwarded; null when nothing is to be sent.
        /// </summary>
        protected string Receive(IOCPP_ChargingPoint chargingPoint, string frame, bool onServer)
        {
            string reply = chargingPoint.ProcessTextMessage(frame, onServer, out bool sendForward, out bool nextRequest, out bool isResponse);
            if (reply != null || nextRequest || sendForward)
                return reply;
            string messageID = string.Empty, errorCode = "ProtocolError";
            try
            {
                JArray call = JArray.Parse(frame);
                messageID = call[1].Value<string>();
                // A known action whose payload was not taken is a formation violation.
                errorCode = typeof(OCPP_Actions).GetField(call[2].Value<string>()) != null ? "FormationViolation" : "NotImplemented";
            }
            catch (Exception)
            {
            }
            return JSON2String(new JArray(4, messageID, errorCode, string.Empty, new JObject()), null);
        }

        public abstract void Dispose();
    }
}
