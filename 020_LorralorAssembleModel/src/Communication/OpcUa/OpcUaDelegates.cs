/*
 * Callback signatures for alarm and event notifications, item data changes, server closing,
 * certificate checks and value changes; the last two take types from the Opc.Ua library.
 */
using System;

namespace Lorralor.Assemble.Model.Communication.OpcUa
{
    public delegate void Event_AEEvent(OPC_UA.AEEvent_Type notification);

    public delegate void Event_DataChange(object sender, OPCItem Item);

    public delegate void Event_ServerClosed(object sender, EventArgs e);

    public delegate void certificateValidation(Opc.Ua.CertificateValidator validator, Opc.Ua.CertificateValidationEventArgs e);

    public delegate void valueChanged(object clientHandle, Opc.Ua.DataValue value);
}
