/*
 * Presents a file-backed port in the designer, whose connectors from ID 32 upward stand for the
 * pins described by a FilePortConfig on the FilePortMfc model. LoadFileConfig reads an XML element
 * with a Name attribute and GPIO children, turns each child into a FilePinHandle according to its
 * MultiConfig kind and hands the finished config to the model, and the connector labels are later
 * read from the item names in that config. Serialize writes a one-byte format version ahead of the
 * base payload and writes nothing for MFC-only serializers, while DeSerialize insists on that
 * version byte.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Communication.Linux;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Core.Logging;
using System.IO;
using System.Windows.Controls;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
    /// <summary>
    /// File Port
    /// </summary>
    public class FilePort : PortBase, ITimedGetValue, ISerializeMfc
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilePort"/> class.
        /// </summary>
        /// <param name="fb">The parent function block.</param>
        /// <param name="iFBAddress">The address.</param>
        public FilePort(FunctionBlockRss fb, ushort iFBAddress) : this(new FilePortMfc(fb, iFBAddress))
        {
        }

        #region Serializer Version 1
        /// <summary>
        /// DeSerialize accepts only this exact byte; any other value read back makes it throw
        /// NotSupportedException.
        /// </summary>
        private const byte VERSION = 1;
        /// <summary>
        /// Initializes a new instance of the <see cref="FilePort"/> class.
        /// </summary>
        /// <param name="mfcPort">The MFC port.</param>
        public FilePort(FilePortMfc mfcPort) : base(mfcPort)
        {
            InitPort();
        }

        private void InitPort()
        {
            HideConnectorCount = true;
            ResourceName = "Port_File";

            // A single designer type 0 with an empty label is registered.
            AddDesignerType(0, string.Empty);
        }

        /// <summary>
        /// Gets the connector label.
        /// </summary>
        /// <param name="iConID">The connector ID.</param>
        /// <returns>The connector label.</returns>
        public override string GetConnectorLabel(byte iConID)
        {
            // IDs below 32 use the base label; from 32 upward the ID minus 32 indexes
            // Config.Items, so ID 34 shows the name of item 2.
            if (iConID < 32) return base.GetConnectorLabel(iConID);
            var index = iConID - 32;
            var port = (FilePortMfc)PortMfc;
            if (index < port.Config.Items.Length)
            {
                return port.Config.Items[index].Name;
            }
            // An index past the loaded items gives this text instead of an exception, e.g. ID 40
            // with five items gives "GPIO 8 not available!".
            return "GPIO " + index.ToString() + " not available!";
        }

        /// <summary>Gets the connector label as resource parameter.</summary>
        /// <param name="iConID">The connector ID.</param>
        /// <returns></returns>
        public string[] GetConnectorLabelAsResourceParameter(byte iConID)
        {
            // Unlike the EnOcean port's version, this never returns null, and its one element is
            // the finished label text.
            return new string[] { GetConnectorLabel(iConID) };
        }

        /// <summary>Gets the port control.</summary>
        /// <returns></returns>
        public override object GetPortControl()
        {
            // A new File control is created on every call.
            return new Controls.Extensions.File();
        }

        #region FileConfigLoad
        /// <summary>
        /// File the config.
        /// </summary>
        /// <param name="config">The file config.</param>
        public bool LoadFileConfig(XElement config)
        {
            // Returns true once a non-null element has been processed, even when some GPIO entries
            // failed; it returns false for a null element or when the outer block throws.
            try
            {
                if (config != null)
                {
                    // XElement.Attribute returns null for a missing attribute, so a missing Name
                    // throws NullReferenceException here; the outer handler catches it, nothing is
                    // loaded and false is returned.
                    CustomName = config.Attribute("Name").Value;
                    XElement[] xGPIOs = config.Elements("GPIO").ToArray();
                    FilePortConfig fpc = new FilePortConfig();
                    // The config is sized from the GPIO count before parsing, so an entry that
                    // fails leaves its slot unassigned by this loop instead of shrinking the
                    // array.
                    fpc.Create(xGPIOs.Length);
                    FilePinHandle pin;

                    for (int i = 0; i < fpc.Array.Length; i++)
                    {
                        pin = new FilePinHandle();
                        pin.Name = string.Empty;
                        // step records the attribute being read, so the error log can say where a
                        // failing entry stopped.
                        var step = "Name";
                        try
                        {
                            XElement xGPIO = xGPIOs[i]; //Input::: Name; MultiConfig; Direction[; Gpio] [; Path]; [DecimalPlaces][; Min][; Max]; Limit[; Scale]
                            pin.Name = xGPIO.Attribute("Name").Value;
                            step = "MultiConfig";
                            // Enum.Parse accepts the member name or its numeric text and is
                            // case-sensitive; an unknown value throws, and only this entry is
                            // skipped.
                            pin.MultiConfig = (MultiPinConfig)System.Enum.Parse(typeof(MultiPinConfig), xGPIO.Attribute("MultiConfig").Value);
                            step = "Direction";
                            pin.Direction = (PinDirection)System.Enum.Parse(typeof(PinDirection), xGPIO.Attribute("Direction").Value);
                            // GPIO pins need only a Gpio number; every other kind reads a Path,
                            // and Boolean and String pins stop there.
                            if (pin.MultiConfig == MultiPinConfig.GPIO)
                            {
                                step = "Gpio";
                                pin.Gpio = Convert.ToUInt16(xGPIO.Attribute("Gpio").Value);
                            }
                            else
                            {
                                step = "Path";
                                pin.PinPath1 = xGPIO.Attribute("Path").Value;
                                if (pin.MultiConfig != MultiPinConfig.Boolean && pin.MultiConfig != MultiPinConfig.String)
                                {
                                    step = "DecimalPlaces";
                                    pin.DecimalPlaces = Convert.ToByte(xGPIO.Attribute("DecimalPlaces").Value);

                                    // Single pins take optional Scale and Limit plus either a
                                    // scale table or Min and Max, while other numeric kinds must
                                    // have Min, Max, PinMin and PinMax.
                                    if (pin.MultiConfig == MultiPinConfig.Single)
                                    {
                                        step = "Scale";
                                        XAttribute xScale = xGPIO.Attribute("Scale");
                                        if (xScale != null)
                                        {
                                            pin.Scale = Convert.ToDouble(xScale.Value);
                                        }
                                        step = "Limit";
                                        XAttribute xLimit = xGPIO.Attribute("Limit");
                                        if (xLimit != null)
                                        {
                                            pin.Limit = Convert.ToDouble(xLimit.Value);
                                        }

                                        step = "ScalePoint";
                                        var xScalePoints = xGPIO.Elements("ScalePoint").ToArray();
                                        // A table needs at least two ScalePoint children; with
                                        // zero or one the Min/Max branch below is used instead.
                                        if (xScalePoints != null && xScalePoints.Length > 1)
                                        {
                                            /*With ScalePoints*/
                                            pin.ScaleList = new ScaleValueList();
                                            pin.ScaleList.Create(xScalePoints.Length);
                                            for (int s = 0; s < xScalePoints.Length; s++)
                                            {
                                                var xSP = xScalePoints[s];

                                                // PhysVal becomes X (the pin side) and Real becomes
                                                // Y (the value side).
                                                pin.ScaleList.Values[s].X = Convert.ToDouble(xSP.Attribute("PhysVal").Value);
                                                pin.ScaleList.Values[s].Y = Convert.ToDouble(xSP.Attribute("Real").Value);
                                            }
                                            // The ranges come from the first and last points in
                                            // file order, truncated by the long cast, e.g. points
                                            // (0, -20) and (1000, 80.5) give PinMin 0, Min -20,
                                            // PinMax 1000 and Max 80; nothing is sorted.
                                            pin.PinMin = (long)pin.ScaleList.Values[0].X;
                                            pin.Min = (long)pin.ScaleList.Values[0].Y;
                                            pin.PinMax = (long)pin.ScaleList.Values[xScalePoints.Length - 1].X;
                                            pin.Max = (long)pin.ScaleList.Values[xScalePoints.Length - 1].Y;
                                        }
                                        else
                                        {
                                            step = "Min";
                                            pin.Min = Convert.ToDouble(xGPIO.Attribute("Min").Value);
                                            step = "Max";
                                            pin.Max = Convert.ToDouble(xGPIO.Attribute("Max").Value);
                                            step = "PinMin";
                                            XAttribute xPinMin = xGPIO.Attribute("PinMin");
                                            // With no PinMin attribute the pin-side bound comes
                                            // from Min, multiplied by Scale if one was given and
                                            // truncated toward zero: Min -20 with Scale 10 gives
                                            // PinMin -200, and without Scale PinMin is -20.
                                            if (xPinMin == null)
                                            {
                                                if (pin.Scale.HasValue)
                                                {
                                                    pin.PinMin = (long)(pin.Min * pin.Scale.Value);
                                                }
                                                else
                                                {
                                                    pin.PinMin = (long)pin.Min;
                                                }
                                            }
                                            else
                                            {
                                                pin.PinMin = Convert.ToInt64(xPinMin.Value);
                                            }
                                            step = "PinMax";
                                            XAttribute xPinMax = xGPIO.Attribute("PinMax");
                                            // PinMax is derived from Max in the same way, so Max
                                            // 80 with Scale 10 gives 800.
                                            if (xPinMax == null)
                                            {
                                                if (pin.Scale.HasValue)
                                                {
                                                    pin.PinMax = (long)(pin.Max * pin.Scale.Value);
                                                }
                                                else
                                                {
                                                    pin.PinMax = (long)pin.Max;
                                                }
                                            }
                                            else
                                            {
                                                pin.PinMax = Convert.ToInt64(xPinMax.Value);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Here all four bounds are required attributes; PT1000
                                        // pins also need a second path.
                                        step = "Min";
                                        pin.Min = Convert.ToDouble(xGPIO.Attribute("Min").Value);
                                        step = "Max";
                                        pin.Max = Convert.ToDouble(xGPIO.Attribute("Max").Value);
                                        step = "PinMin";
                                        pin.PinMin = Convert.ToInt64(xGPIO.Attribute("PinMin").Value);
                                        step = "PinMax";
                                        pin.PinMax = Convert.ToInt64(xGPIO.Attribute("PinMax").Value);

                                        if (pin.MultiConfig == MultiPinConfig.PT1000)
                                        {
                                            step = "PinPath2";
                                            pin.PinPath2 = xGPIO.Attribute("PinPath2").Value;
                                        }
                                    }
                                }
                            }

                            // Only pins parsed without an exception reach this assignment.
                            fpc.Items[i] = pin;
                        }
                        catch (Exception ex)
                        {
                            // The message names the pin, which is empty if reading Name itself
                            // failed, and the last step reached, e.g. "Name: T1, Step: Max.".
                            string ErrorSource = "Name: " + pin.Name + ", Step: " + step + ".";
                            Log.Error(Globals.GetResourceValue("File_nApi_LoadGPIO_Error") + ErrorSource + " Error: " + ex.Message);
                            Log.Debug("LoadFileConfig:" + ErrorSource, ex);
                        }
                    }
                    ((FilePortMfc)PortMfc).LoadFilePortConfig(fpc);

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Only the outer failure is logged here; the caller learns of it through the false
                // return.
                Log.Error(Globals.GetResourceValue("File_nApi_LoadGPIO_Error"));
                Log.Debug("LoadFileConfig", ex);
            }
            return false;
        }
        #endregion FileConfigLoad

        /// <summary>
        /// Serialize the specified stream.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="stream">The stream.</param>
        public void Serialize(SerializeMfc serializer, Stream stream)
        {
            // An MFC-only serializer gets nothing from this port, not even the version byte.
            if (serializer.MFCONLY)
            {
                //Port Configurations only for MFC Execution
                return;
            }
            //Write Version
            stream.WriteByte(VERSION);
            base.Serialize(serializer, stream);
        }

        /// <summary>
        /// Des the serialize.
        /// </summary>
        /// <param name="serializer">The serializer.</param>
        /// <param name="stream">The stream.</param>
        /// <exception cref="System.NotSupportedException"></exception>
        public void DeSerialize(SerializeMfc serializer, Stream stream)
        {
            // At end of stream ReadByte returns -1, which the byte cast turns into 255, so the
            // check fails and the method throws.
            var version = (byte)stream.ReadByte();
            if (version == VERSION)
            {
                base.DeSerialize(serializer, stream);
            }
            else
            {
                throw new NotSupportedException("Serializer Version " + version.ToString());
            }
        }
        #endregion Serializer Version 1
    }
}
