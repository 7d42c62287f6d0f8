/*
 * Response contract: a read-only result and timestamp, plus JSON serialization.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Velvodor.OCPP16.MessageBase {

  public interface IResponse {
    Result Result { get; }
    DateTime ResponseTimestamp { get; }
    JObject ToJSON();

  }
}
