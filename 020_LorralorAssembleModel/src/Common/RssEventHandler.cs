/*
 * Delegate for handlers that receive only the sender and return nothing.
 */
namespace Lorralor.Assemble.Model.Common;

public delegate void RssEventHandler(object sender);
