/*
 * Contracts for a virtual charging point in two roles: a shared base that routes text or byte
 * messages and manages connectors, extended by a client side that talks to a server and a server
 * side that drives a client. Each role exposes a concurrent queue of JSON arrays and a
 * state-change event for its peer connection.
 */
using Newtonsoft.Json.Linq;
using System;

namespace Velvodor.OCPP16 {
  /// <summary>Interface for virtual pile</summary>
  public interface IOCPP_ChargingPoint {
    string ListenerKey { get; }
    string ServerHostPathID { get; }
    /// <summary>Host path of the server</summary>
    string ServerHostPath { get; set; }

    /// <summary>Charging station id</summary>
    string ChargePointID { get; set; }

    /// <summary>Processing behavior</summary>
    OCPP_ProcessorBase Processor { get; set; }

    bool Trace { get; set; }
    bool IsNotAssigned { get; }


    /// <summary>
    /// The text and byte overloads share three out flags, which every implementation must assign
    /// before returning.
    /// </summary>
    string ProcessTextMessage(string data, bool fromClient, out bool sendForward, out bool nextRequest, out bool isResponse);
    byte[] ProcessTextMessage(byte[] decoded, bool fromClient, out bool sendForward, out bool nextRequest, out bool isResponse);

    void AssignConnector(OCPP_ConnectorBase connector);
    void RefreshConnector(OCPP_ConnectorBase connector);
    void RemoveConnector(OCPP_ConnectorBase connector);

    /// <summary>Clone settings from old to new to retrieve state between request</summary>
    void CloneSettings(IOCPP_ChargingPoint old);

    /// <summary>
    /// Declared directly rather than through IDisposable, so a using block cannot dispose an
    /// IOCPP_ChargingPoint-typed variable.
    /// </summary>
    void Dispose();
    void SetListenerKey();
  }

  /// <summary>Client interface</summary>
  public interface IOCPP_ChargingPointClient : IOCPP_ChargingPoint {
    ConnectionStates ServerState { get; set; }
    /// <summary>
    /// Get-only, so callers can enqueue or dequeue from several threads but cannot replace the
    /// queue itself.
    /// </summary>
    System.Collections.Concurrent.ConcurrentQueue<JArray> ServerQueue { get; }
    event EventHandler ServerStateChanged;
    void SendBootNotification();

    void TrySendEverySecond();
    bool ServerIsConnectedAndRegistered { get; }

    // state info
    string Vendor { get; }
    string Model { get; }
    string SerialNumber { get; }

    // Auth
    string Username { get; set; }
    string Password { get; set; }

    //based on client setting
    string UseServerHostPath { get; set; }
    string UseChargePointID { get; set; }
    string UseServerHostPathID { get; }

    bool ReconnectRequest { get; set; }
  }

  /// <summary>Server Interface</summary>
  public interface IOCPP_ChargingPointServer : IOCPP_ChargingPoint {
    ConnectionStates ClientState { get; set; }
    System.Collections.Concurrent.ConcurrentQueue<JArray> ClientQueue { get; }
    event EventHandler ClientStateChanged;
    void SendResetToClient(bool hard);
    void SendGetConfigurationToClient();

    void StartCharging(int connectorId, string remoteStartIdTag);
    void StopCharging(int connectorId);
  }
}
