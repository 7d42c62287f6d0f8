using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Velvodor.OCPP16.MessageBase;

namespace Velvodor.OCPP16.Message
{
    /// <summary>
    /// A request of type T: its public properties are the payload (see OcppJson), TryParse reads one.
    /// </summary>
    public abstract class RequestBase<T> : IRequest where T : RequestBase<T>
    {
        protected RequestBase()
        {
            RequestTimestamp = DateTime.UtcNow;
        }

        [JsonIgnore]
        public DateTime RequestTimestamp { get; set; }

        public JObject ToJSON() => JObject.FromObject(this, OcppJson.Serializer);

        public static bool TryParse(JObject json, out T request)
        {
            request = OcppJson.Read<T>(json);
            if (request == null) return false;
            request.RequestTimestamp = DateTime.UtcNow;
            return true;
        }
    }

    /// <summary>
    /// A response of type T to a TRequest: its public properties are the payload, TryParse reads one.
    /// </summary>
    public abstract class ResponseBase<TRequest, T> : IResponse where TRequest : IRequest where T : ResponseBase<TRequest, T>
    {
        protected ResponseBase(TRequest request, Result result = null)
        {
            Request = request;
            Result = result ?? Result.OK();
            ResponseTimestamp = DateTime.UtcNow;
        }

        [JsonIgnore]
        public TRequest Request { get; private set; }

        [JsonIgnore]
        public Result Result { get; private set; }

        [JsonIgnore]
        public DateTime ResponseTimestamp { get; private set; }

        public JObject ToJSON() => JObject.FromObject(this, OcppJson.Serializer);

        public static bool TryParse(TRequest request, JObject json, out T response)
        {
            response = OcppJson.Read<T>(json ?? new JObject());
            if (response == null) return false;
            response.Request = request;
            response.Result = Result.OK();
            response.ResponseTimestamp = DateTime.UtcNow;
            return true;
        }

        /// <summary>
        /// For responses without payload.
        /// </summary>
        public static bool TryParse(TRequest request, out T response) => TryParse(request, null, out response);
    }
}
