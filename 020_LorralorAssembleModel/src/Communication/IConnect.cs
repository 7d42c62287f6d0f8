/*
 * A timed-command delegate returning ResultInfo, and the contract for an RS485 link that opens a
 * named serial port at a baud rate, tracks its last successful command and exchanges module
 * requests through SendAndReceive.
 */
using System;

using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication;

public delegate ResultInfo DelegateTimedCommand(object argument);
public interface IConnectRS485 : IDisposable
{
    string PortName { get; set; }
    bool HasSerial { get; }
    bool Trace { get; set; }

    bool IsOpen { get; }

    void Open();

    void Close();

    bool SetSerial(string portname, int baudRate);

    DateTime LastSuccessFullCommand { get; }

    ResultInfo SendAndReceive(object sender, bool trace, ulong modulnummer, int code, int valueHigh, int valueLow, byte[] recvBuffer, ushort recvLength, int iTimeout, int iTimeoutRetry, params int[] values);
}
