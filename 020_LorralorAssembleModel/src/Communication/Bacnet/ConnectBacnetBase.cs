/*
 * Turns BACnet responses, which the native ASDSSampleAPI stack has already rendered as XML, into
 * values on a port's IO tags. Subclasses supply the transport through the abstract Open, Close,
 * Subscribe and WriteValue members, and hand each decoded response to ProcessXML together with the
 * sender's endpoint. ProcessXML finds the owning BacnetPortMfc in ReceivePorts by a numeric key
 * built from the sender address, the port and the communication interface ID. It then walks the
 * XML and uses a private name-to-tag buffer to link an object name with its IO tag before writing
 * the value. Both dictionaries are read and changed only while _comInterface.LockObject is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports.Extensions;

namespace Lorralor.Assemble.Model.Communication.Bacnet
{
    /// <summary>
    /// Base for BACnet connections: the constructor sets up the shared native stack, and ProcessXML
    /// applies incoming results to registered ports.
    /// </summary>
    public abstract class ConnectBacnetBase
    {
        /// <summary>
        /// Size in bytes of the unmanaged buffers that subclasses allocate for native request
        /// encoding.
        /// </summary>
        protected const ushort MAXIMUM_BACNET_MESSAGE = 1528;

        /// <summary>
        /// 47808 (0xBAC0) is the well-known BACnet/IP UDP port.
        /// </summary>
        public const ushort DEFAULT_PORT = 47808;

        /// <summary>
        /// Return code that ASDSSampleAPI.SetDevice is compared against to detect success.
        /// </summary>
        protected const ushort API_SUCCESS = 1;

        #region Private Fields

        /// <summary>
        /// Registered receive ports, keyed by a ulong; ProcessXML looks entries up under
        /// _comInterface.LockObject and ignores responses whose key has no entry.
        /// </summary>
        protected readonly Dictionary<ulong, BacnetPortMfc> ReceivePorts = new Dictionary<ulong, BacnetPortMfc>();

        /// <summary>
        /// Pending object-name to IO-tag links; entries are added by addToBuffer and removed after
        /// a value or an error for that name has been applied.
        /// </summary>
        private readonly Dictionary<string, BacnetPortMfc.BacnetAnalogIoTagMFC> buffer = new Dictionary<string, BacnetPortMfc.BacnetAnalogIoTagMFC>();

        protected uint _myDeviceInstance;
        protected ushort _network;
        protected CommunicationInterface _comInterface;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Network number and device instance are pushed into the native stack here, so they are in
        /// place before a subclass constructor or any request runs.
        /// </summary>
        public ConnectBacnetBase(CommunicationInterface ci,ushort network, uint myDeviceInstance)
        {
            _comInterface = ci;

            _network = network;
            _myDeviceInstance = myDeviceInstance;

            ASDSSampleAPI.SetOurNetworkNumber((uint)_network);
            var result = ASDSSampleAPI.SetDevice(_myDeviceInstance);
            // A failed SetDevice is only logged; construction still finishes.
            if (result != API_SUCCESS)
            {
                LogMfc.Debug("Unable to set our device ID: " + _myDeviceInstance);
            }
        }

        #endregion Public Constructors

        #region Internal Methods

        /// <summary>
        /// Opens the transport; subclasses decide how.
        /// </summary>
        internal abstract void Open();

        internal abstract void Close();

        /// <summary>
        /// Reports whether the transport is usable; an implementation may open it as a side effect.
        /// </summary>
        internal abstract bool IsOpen();

        /// <summary>
        /// Registers the port for incoming data and sends a subscription request to the device;
        /// returns false if the request could not be built or sent.
        /// </summary>
        internal abstract bool Subscribe(BacnetPortMfc port, string deviceIP, int udpPort, uint myPort, uint deviceID, bool enableTrace);

        /// <summary>
        /// Encodes and sends a single value write to the device; returns false on an encode or send
        /// failure.
        /// </summary>
        internal abstract bool WriteValue(string deviceIP, int udpPort, uint deviceID, uint objectType, byte tag, float value, bool trace);

        #endregion Internal Methods

        #region Protected Methods
        /// <summary>
        /// Applies one XML response to the port registered for the sender. Under the lock it stops
        /// at the first recognised child of the selected root node: one branch only records a
        /// name-to-tag link, another parses a value and writes it to the buffered tag, and the
        /// error branch marks that tag as a communication error. If no port matches, only a log
        /// line is written.
        /// </summary>
        [ObfuscationAttribute(Feature = "encryptmethod", Exclude = false)]
        protected void ProcessXML(IPEndPoint ip, int port, string xml)
        {
            var keyId = Convert.ToUInt64(IPAddressFormatter.IPToLong(ip.Address.ToString()).ToString() + port.ToString() + _comInterface.ID.ToString());
            BacnetPortMfc receivePort = null;
            // The lock is held only for the lookup and released before the XML is parsed.
            MonitorExt.Enter(_comInterface.LockObject);
            try
            {
                if (ReceivePorts.ContainsKey(keyId))
                {
                    receivePort = ReceivePorts[keyId];
                }
            }
            finally
            {
                MonitorExt.Exit(_comInterface.LockObject);
            }
            if (receivePort != null)
            {
                if (receivePort.Trace)
                {
                    LogMfc.Debug(string.Format(StringCipher.Decrypt("fXDvNNlw7HRiD+NK/iz2xVvIo5ha5akzBh9CvVnGqh8/iPuab8lbDJDbhknyCTQQ", CipherKey.Phrase), ip.Address.ToString(), port, keyId));
                    LogMfc.Debug(StringCipher.Decrypt("YOHwaZ52Kqk7a7qnJeSztg==", CipherKey.Phrase) + xml);
                }
                using (var sr = new StringReader(xml))
                using (var reader = XmlReader.Create(sr))
                {
                    // The XPathDocument is built before the try below, so malformed XML throws out
                    // of this method rather than being logged here.
                    var doc = new XPathDocument(reader);
                    var nav = doc.CreateNavigator();
                    MonitorExt.Enter(_comInterface.LockObject);
                    try
                    {
                        //oBuffer for ObjectName <-> Object
                        var oBuffer = nav.Select(StringCipher.Decrypt("Visn0HMy4WTXnMyG7WpChg==", CipherKey.Phrase));
                        // The iterator has to be advanced before Current points at the first
                        // match; the Matches check then confirms it really is the expected node.
                        oBuffer.MoveNext();
                        if (oBuffer.Current.Matches(StringCipher.Decrypt("Visn0HMy4WTXnMyG7WpChg==", CipherKey.Phrase)))
                        {
                            var found = false;
                            // Moves the navigator to the children one at a time; the loop ends
                            // after the first recognised child because found is set, or when there
                            // are no more siblings.
                            if (oBuffer.Current.MoveToFirstChild())
                            {
                                do
                                {
                                    var nodeName = oBuffer.Current.Name;
                                    if (nodeName == StringCipher.Decrypt("3h+aBYQ0hSMhR3Fc40221w==", CipherKey.Phrase))
                                    {
                                        #region AI

                                        // This branch only records which IO tag the object name in
                                        // the attribute refers to; it writes no value.
                                        found = true;
                                        if (receivePort.Trace)
                                        {
                                            LogMfc.Debug(StringCipher.Decrypt("Y6qoXGUS7THjPaIr2nq9f6uxSX3GB9anJg352cDQUedppO7ahcRtSmwn+CWQGF9o", CipherKey.Phrase));
                                        }
                                        var objectI = oBuffer.Current.GetAttribute(StringCipher.Decrypt("XJxBWTiz3RSIwGnh54Q0HA==", CipherKey.Phrase), string.Empty);
                                        // oBuffer is replaced by a nested selection, so from here
                                        // on its Current is the node passed to addToBuffer.
                                        oBuffer = oBuffer.Current.Select(StringCipher.Decrypt("ow+d6umAxbtyUcFCdOrZjA==", CipherKey.Phrase));
                                        oBuffer.MoveNext();

                                        if (oBuffer.Current != null)
                                        {
                                            addToBuffer(receivePort, oBuffer, objectI);
                                        }

                                        #endregion AI
                                    }
                                    else if (nodeName == StringCipher.Decrypt("lrJJ3EL+fs4grnS88qVtoA==", CipherKey.Phrase))
                                    {
                                        #region AO

                                        found = true;
                                        if (receivePort.Trace)
                                        {
                                            LogMfc.Debug(StringCipher.Decrypt("yqP4jOmvMiOXBy7DwpdXJUCof13MNj3PjGRgOZThd2f07d7I4XQILDISR3EuxxRX", CipherKey.Phrase));
                                        }
                                        var objectO = oBuffer.Current.GetAttribute(StringCipher.Decrypt("VJpk1FY/DzImyaa05KAojw==", CipherKey.Phrase), string.Empty);
                                        // If the name has not been linked by an earlier response,
                                        // the link is taken from a nested node in this same
                                        // response.
                                        if (!buffer.ContainsKey(objectO))
                                        {
                                            if (receivePort.Trace)
                                            {
                                                LogMfc.Debug(StringCipher.Decrypt("7OrPXBhf3zq7PMp5XL09XxXzxZ9ahrI/fwC31XeOqW2L6hix65KZKCQ66S4Z/+gIuK42zzYHKFiVVKuxyZjJ4Q==", CipherKey.Phrase) + objectO + StringCipher.Decrypt("6TvTut1Qr1P1X1NOcIxGpQ==", CipherKey.Phrase));
                                            }
                                            var oBuffer2 = oBuffer.Current.Select(StringCipher.Decrypt("XILzTyziE6YmozjMQwSa+w==", CipherKey.Phrase));
                                            oBuffer2.MoveNext();
                                            if (oBuffer2.Current != null)
                                            {
                                                addToBuffer(receivePort, oBuffer2, objectO);
                                            }
                                        }

                                        // Throws KeyNotFoundException when no link exists and none
                                        // could be built; the catch below logs it and the lock is
                                        // still released.
                                        var entryO = buffer[objectO];

                                        var vBuffer = default(XPathNodeIterator);

                                        // The node holding the value depends on the tag's
                                        // configured object type; binary and integer types share
                                        // one selector, and any other type leaves vBuffer null so
                                        // that no value is written.
                                        switch (entryO.GetConfigItem().ObjectType)
                                        {
                                            case BacnetObjectType.Analog_Input:
                                            case BacnetObjectType.Analog_Output:
                                            case BacnetObjectType.Analog_Value:
                                                vBuffer = oBuffer.Current.Select(StringCipher.Decrypt("l1m7oT7zihfPBu7xMEfn8Q==", CipherKey.Phrase));
                                                break;

                                            case BacnetObjectType.Binary_Input:
                                            case BacnetObjectType.Binary_Output:
                                            case BacnetObjectType.Binary_Value:
                                                vBuffer = oBuffer.Current.Select(StringCipher.Decrypt("691/OKl+5ZKEzj5caFm2ag==", CipherKey.Phrase));
                                                break;

                                            case BacnetObjectType.Integer_Value:
                                                vBuffer = oBuffer.Current.Select(StringCipher.Decrypt("691/OKl+5ZKEzj5caFm2ag==", CipherKey.Phrase));
                                                break;

                                            case BacnetObjectType.Multi_State_Input:
                                            case BacnetObjectType.Multi_State_Output:
                                            case BacnetObjectType.Multi_State_Value:
                                                vBuffer = oBuffer.Current.Select(StringCipher.Decrypt("tlrpqihpPah6a5RYp8gk7Q==", CipherKey.Phrase));
                                                break;
                                        }
                                        if (vBuffer != null)
                                        {
                                            vBuffer.MoveNext();
                                            if (vBuffer.Current != null)
                                            {
                                                var sVal = vBuffer.Current.Value;
                                                // When the text contains the marker string, commas
                                                // become dots before parsing, so for example "21,5"
                                                // is parsed as 21.5.
                                                if (sVal.Contains(StringCipher.Decrypt("9ZuUHG+s/aT3ydl2o6zgKg==", CipherKey.Phrase)))
                                                {
                                                    sVal = sVal.Replace(',', '.');
                                                }

                                                DoubleN newVal = DoubleN.Parse(sVal);

                                                // Boolean tags collapse to 100 for any positive
                                                // value and 0 otherwise, e.g. 0.5 becomes 100; Min
                                                // and Max must therefore cover 0 to 100, or the
                                                // range check below marks the value out of range.
                                                if (entryO.GetConfigItem().IsBoolean)
                                                {
                                                    newVal = (DoubleN)(newVal > (DoubleN)0d ? 100d : 0d);
                                                }

                                                if (receivePort.Trace)
                                                {
                                                    var oi = entryO.GetConfigItem();
                                                    LogMfc.Debug(string.Format(StringCipher.Decrypt("gn+jrtxYAZJ0Feqk8IDFyUlAEOH6EEw4eA6afwYqO2BPhEdOTFtaM6MeIBTuE3YtKFFxseNxMdZzuiV9HiMME3h/5nMQhYJu+jDjsSOzo5bOr4jK3sOsIbgT3Y5AYYjLUl6fQGTWPuODGEPbA2VST9qpcgU/iRo2DtzO3wy2JgLOhvQPz6mfRkL2HyiCOoHXLDmlXm5IjDQV1EcxGRy8tg==", CipherKey.Phrase), receivePort.Name, ip.Address.ToString(), port, oi.ObjectType, oi.ObjectID, entryO.Min, entryO.Max, newVal));
                                                }

                                                // A value outside [Min, Max] is not stored; the tag
                                                // gets the OutOfRange null reason instead.
                                                if (newVal > (DoubleN)entryO.Max || newVal < (DoubleN)entryO.Min)
                                                {
                                                    entryO.SetValueFromPin((DoubleN)NullReasons.OutOfRange, receivePort.ReadBeforeWrite);
                                                }
                                                else
                                                {
                                                    entryO.SetValueFromPin(newVal, receivePort.ReadBeforeWrite, true);
                                                }

                                                // The port's Current pin is set to 100 after a value
                                                // has been read, even when that value was out of
                                                // range.
                                                receivePort.Current.SetValueFromPin((DoubleN)100d, receivePort.ReadBeforeWrite);
                                            }
                                        }
                                        // The link is removed after each value response, so the
                                        // next one for this name rebuilds it from its own XML.
                                        buffer.Remove(objectO);

                                        #endregion AO
                                    }
                                    else if (nodeName == StringCipher.Decrypt("HfBiSIzDESL/Up+vppISIQ==", CipherKey.Phrase))
                                    {
                                        #region Error

                                        found = true;
                                        if (receivePort.Trace)
                                        {
                                            LogMfc.Debug(StringCipher.Decrypt("s1EWvCpXsHx5dbogejPzUCIo6tmdJT76zjDxgx/orCRlLyMiAL/DAiRsDT+VZWGG", CipherKey.Phrase));
                                        }
                                        var objectO = oBuffer.Current.GetAttribute(StringCipher.Decrypt("VJpk1FY/DzImyaa05KAojw==", CipherKey.Phrase), string.Empty);
                                        // An error for a name with no buffered link changes
                                        // nothing.
                                        if (buffer.ContainsKey(objectO))
                                        {
                                            var entryO = buffer[objectO];
                                            // The tag is marked with a communication error, the
                                            // port's Current pin drops to 0, and the link is
                                            // removed.
                                            entryO.SetValueFromPin((DoubleN)NullReasons.CommunicationError, receivePort.ReadBeforeWrite);
                                            receivePort.Current.SetValueFromPin((DoubleN)0d, receivePort.ReadBeforeWrite);
                                            buffer.Remove(objectO);
                                        }

                                        #endregion Error
                                    }
                                } while (!found && oBuffer.Current.MoveToNext());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Errors while walking the XML are logged with the port key; the finally
                        // releases the lock on every path.
                        LogMfc.Debug(StringCipher.Decrypt("NJZJpOFa/xa9lzVUwCpSp4vu7GMfQb5S0BnNGnlvelU2oEBMASNsn7I+kkBnlNK1V6d1pOrxZ+JF/Fd8TlmBe0xz2Z/U1gxdiLeLx8cfDan5faBaVWY+U1aN5yrGaAdQ", CipherKey.Phrase) + keyId.ToString() + StringCipher.Decrypt("SXJ71fWAYMNJ7Cp5HmoS5Q==", CipherKey.Phrase) + e.Message);
                    }
                    finally
                    {
                        MonitorExt.Exit(_comInterface.LockObject);
                    }
                }
            }
            else
            {
                // No port is registered under this key, so the response is dropped and only the
                // key is logged.
                LogMfc.Debug(StringCipher.Decrypt("SkhX7BTx03xv1tl3RrbkPiroqi+CSxjoBnPPQ3YPPCYWsB5RweJCgGhBjbO+PAjw", CipherKey.Phrase) + keyId.ToString());
            }
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Debug helper that logs the navigator's attribute and child flags, inner XML, names and
        /// value between separator lines.
        /// </summary>
        [ObfuscationAttribute(Feature = "encryptmethod", Exclude = true)]
        private void logNavigator(XPathNavigator nav)
        {
            LogMfc.Debug("**********************************");
            LogMfc.Debug("**********************************");
            LogMfc.Debug(StringCipher.Decrypt("RW3E4+uyf69dYuGjeRtPYw==", CipherKey.Phrase) + nav.HasAttributes.ToString());
            LogMfc.Debug(StringCipher.Decrypt("882K6hM+e0LuMlxecVjFMQ==", CipherKey.Phrase) + nav.HasChildren.ToString());
            LogMfc.Debug(StringCipher.Decrypt("LBOsKWO5TUZpcuHhyBfUrPAgCdK3K0psvQYb5JTYPsY=", CipherKey.Phrase) + nav.InnerXml);
            LogMfc.Debug(StringCipher.Decrypt("DJUaaQ8dotCOZ2vffrbksw==", CipherKey.Phrase) + nav.LocalName);
            LogMfc.Debug(StringCipher.Decrypt("+oLjjCMG5j6GD2kGplj49Q==", CipherKey.Phrase) + nav.Name);
            LogMfc.Debug(StringCipher.Decrypt("iXsMuzXYnpWcRgHhOkBsyA==", CipherKey.Phrase) + nav.Value);
            LogMfc.Debug("**********************************");
            LogMfc.Debug("**********************************");
        }

        /// <summary>
        /// Debug helper that logs the iterator's count, current position and text between separator
        /// lines.
        /// </summary>
        [ObfuscationAttribute(Feature = "encryptmethod", Exclude = true)]
        private void logIterator(XPathNodeIterator iterator)
        {
            LogMfc.Debug("**********************************");
            LogMfc.Debug("**********************************");
            LogMfc.Debug(StringCipher.Decrypt("JbXvHbGIxNTaR0QZZMqrj5jhU97BWNNLGy6XlIRC+1s=", CipherKey.Phrase) + iterator.Count.ToString());
            LogMfc.Debug(StringCipher.Decrypt("a6o7+SCK2YqmJNqhBbAE9AXvqpFVqTXGihqLuPe6Ejw=", CipherKey.Phrase) + iterator.CurrentPosition.ToString());
            LogMfc.Debug(StringCipher.Decrypt("ZAL5ZN5PRFavagGrL8fybOQj5XR0sQjs97IvAOkGHII=", CipherKey.Phrase) + iterator.ToString());
            LogMfc.Debug("**********************************");
            LogMfc.Debug("**********************************");
        }

        /// <summary>
        /// Reads two attributes from the iterator's current node, the object type name and the
        /// numeric object ID, resolves the port's IO tag for them and stores it under key,
        /// replacing an older entry. The caller has to hold the lock, since buffer is not
        /// synchronised on its own.
        /// </summary>
        [ObfuscationAttribute(Feature = "encryptmethod", Exclude = false)]
        private void addToBuffer(BacnetPortMfc receivePort, XPathNodeIterator t, string key)
        {
            if (t != null)
            {
                var bType = t.Current.GetAttribute(StringCipher.Decrypt("jCzLqFUpXiIMDtmUnGviFw==", CipherKey.Phrase), string.Empty);
                var bId = t.Current.GetAttribute(StringCipher.Decrypt("kLJ6cOce4cqVoAswsbPAZA==", CipherKey.Phrase), string.Empty);
                // Enum.Parse throws ArgumentException on an unknown type name and uint.Parse
                // throws FormatException on non-numeric text; both propagate to the catch in
                // ProcessXML.
                var objectType = (BacnetObjectType)Enum.Parse(typeof(BacnetObjectType), bType);
                var objectId = uint.Parse(bId);
                var bIo = receivePort.GetIoTag(objectType, objectId);
                if (buffer.ContainsKey(key))
                {
                    buffer[key] = bIo;
                }
                else
                {
                    buffer.Add(key, bIo);
                }
            }
        }

        #endregion Private Methods
    }
}
