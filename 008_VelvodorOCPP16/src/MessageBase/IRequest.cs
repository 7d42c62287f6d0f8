/*
 * Outgoing request contract: JSON serialization plus a settable request timestamp.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Velvodor.OCPP16.MessageBase {

  public interface IRequest {
    JObject ToJSON();
    DateTime RequestTimestamp { get; set; }
  }
}
