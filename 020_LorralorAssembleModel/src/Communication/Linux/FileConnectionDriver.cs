/*
 * Reads and writes hardware pins that appear as files, such as sysfs GPIO value files, PWM channel
 * directories, single-value files and two-file readings, by keeping open FileStreams on each
 * FilePinHandle. AllocatePin resolves the path and opens PinStream1, plus PinStream2 for PT1000
 * handles. ReadGpio and ReadPin call AllocatePin themselves when a stream is missing, and
 * ReleasePin closes the streams again. GetPortConnectorValue and SetPortConnectorValue convert
 * between a PortConnector's Min, Max and value type and the raw file text, choosing the GPIO, PWM,
 * string or scaled path from MultiConfig. Each stream read or write locks the whole file, seeks to
 * offset 0 and unlocks afterwards, and each write truncates the file to the new length. A timer
 * started around each ReadPin calls CheckPinBusyAlloc, which reopens the streams of the pin still
 * marked busy.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Torvonix;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Communication.Linux
{
    /// <summary>
    /// Allows connecting to devices like a Raspberry pi using file based access.
    /// </summary>
    public class FileConnectionDriver
    {
        /// <summary>
        /// Turns on the extra debug logging. Exceptions caught in WriteGpio, ReadGpio, ReadPin and
        /// CheckPinBusyAlloc are logged whether or not it is set, while most other failures are
        /// logged only when it is set.
        /// </summary>
        private bool _trace = false;
        /// <summary>
        /// Both modes start as OpenOrCreate and nothing in this class reassigns them. Opening a pin
        /// file whose directory exists therefore creates the file if it is missing, rather than
        /// failing.
        /// </summary>
        private FileMode _configMode = FileMode.OpenOrCreate;
        /// <summary>
        /// OpenFileStream picks this mode when its readwrite flag is false. Because it holds the
        /// same value as _configMode, both branches there open files the same way.
        /// </summary>
        private FileMode _readMode = FileMode.OpenOrCreate;

        /// <summary>
        /// A single 200-byte buffer shared by every ReadPinWithUnlock call. One read takes at most
        /// 200 bytes from a pin file, and any bytes beyond that are not seen.
        /// </summary>
        private byte[] pt1000Read = new byte[200];
        /// <summary>
        /// Timer whose callback is CheckPinBusyAlloc. ReadPin starts it with 1000 before reading
        /// and stops it in its finally block.
        /// </summary>
        private TimerMfc PincSupervisor;
        /// <summary>
        /// Holds the handle ReadPin is reading at the moment, or null. The timer callback uses it
        /// to decide whether any streams need reopening.
        /// </summary>
        private FilePinHandle BusyPin;

        public FileConnectionDriver()
        {
            // The timer is bound to CheckPinBusyAlloc once per driver and is reused by every
            // ReadPin call on this instance.
            PincSupervisor = new TimerMfc(CheckPinBusyAlloc, null);
        }

        /// <summary>
        /// If set probably more Debug output gets written to stdout and/or the Futus TraceLog
        /// </summary>
        public bool Trace { get => _trace; set => _trace = value; }

        /// <summary>
        /// Reads a value from the GPIO pin and sets it to the output.
        /// If PinInt is -1 the PinValue returns the GPIO pin number. For a faster execution it would make sense to set the PinInt to the GPIO.
        /// Means the SetGpio == PinValue.
        /// </summary>
        /// <param name="connector">The target PortConnector where to store gpio input pin state.</param>
        /// <param name="iopath">The pin specification.</param>
        /// <returns>True if the pin was read and connector was updated.</returns>
        public bool GetPortConnectorValue(PortConnector connector, FilePinHandle iopath)
        {
            // Stays NotAvailable when nothing could be read, and is still handed to the connector
            // below. A failed read therefore marks the connector's value as not available while
            // the method returns false.
            DoubleN pinvalue = NullReasons.NotAvailable;
            bool set = false;

            // GPIO and Boolean pins are read as one '0' or '1' character and mapped to the
            // connector's Min or Max. Every other configuration goes through ReadPin.
            if (iopath.MultiConfig == MultiPinConfig.GPIO || iopath.MultiConfig == MultiPinConfig.Boolean)
            {
                bool? gpiovalue = ReadGpio(iopath);
                if (gpiovalue.HasValue)
                {
                    pinvalue = gpiovalue.Value ? connector.Max : connector.Min;
                    set = true;
                }
            }
            else
            {
                // Scaling is requested for every value type except Boolean. Boolean connectors
                // therefore compare the raw, unscaled file value against the handle's Limit.
                DoubleN scaledValue = ReadPin(iopath, connector.ValueType != PortConnectorValueTypes.Boolean);
                if (scaledValue.HasValue)
                {
                    switch (connector.ValueType)
                    {
                        case PortConnectorValueTypes.Number:

                            // Clamps into the connector range. With Min 0 and Max 100, a scaled
                            // reading of 120 becomes 100, -5 becomes 0 and 42.5 stays 42.5.
                            if (scaledValue.Value < connector.Min)
                            {
                                pinvalue = connector.Min;
                            }
                            else if (scaledValue.Value > connector.Max)
                            {
                                pinvalue = connector.Max;
                            }
                            else
                            {
                                pinvalue = scaledValue.Value;
                            }
                            set = true;
                            break;
                        case PortConnectorValueTypes.Boolean:

                            // Threshold on the unscaled reading. With Limit 500, a raw 499 gives
                            // Min, and 500 or more gives Max.
                            if (scaledValue.Value < iopath.Limit)
                            {
                                pinvalue = connector.Min;
                            }
                            else
                            {
                                pinvalue = connector.Max;
                            }
                            set = true;
                            break;
                        case PortConnectorValueTypes.String:

                            // ReadPin returns text for String pins. A numeric result is turned
                            // into its string form, so in this branch the connector always
                            // receives a string DoubleN.
                            if (scaledValue.IsString)
                            {
                                pinvalue = scaledValue;
                            }
                            else
                            {
                                pinvalue = new DoubleN(scaledValue.ToString());
                            }
                            set = true;
                            break;
                    }
                }
            }

            // String connectors get the value assigned directly. All other types go through
            // SetValueFromPin together with the connector's IsInput flag.
            if (connector.ValueType == PortConnectorValueTypes.String)
            {
                connector.Value = pinvalue;
            }
            else
            {
                connector.SetValueFromPin(pinvalue, false, connector.IsInput);
            }

            // True only when a reading was obtained. The connector has been updated in either
            // case.
            return set;
        }

        /// <summary>
        /// Sets a the GPIO output to VOLTHigh or VOLTLow depending on value. If PinInt is -1 sets a GPIO given by PinValue.
        /// For a faster execution it would make sense to set the PinInt to the GPIO. Means the SetGpio == PinValue.
        /// </summary>
        /// <param name="connector">The source PortConnector where the gpio output pin value resides.</param>
        /// <param name="iopath">The path and scale of the pin</param>
        public void SetPortConnectorValue(PortConnector connector, FilePinHandle iopath)
        {
            // Without a value nothing is written, and the pin keeps whatever state its file
            // already holds.
            if (connector.Value.HasValue)
            {
                if (iopath.MultiConfig == MultiPinConfig.GPIO || iopath.MultiConfig == MultiPinConfig.Boolean)
                {
                    // Any value other than the connector's Min drives the pin high ('1'); exactly
                    // Min drives it low ('0').
                    this.WriteGpio(iopath, connector.Value.Value != connector.Min);
                }
                else if (iopath.MultiConfig == MultiPinConfig.PWM)
                {
                    // Turns the value into a percentage of the connector span, which the double
                    // WritePin then scales by PinMax. Value 50 with Min 0 and Max 255 gives about
                    // 19.6. With PinMax 1000000 that becomes 196078 after truncation.
                    double setpoint = connector.Value.Value*100/(connector.Max-connector.Min);  // normalization to 100
                    if (Trace)
                    {
                        LogMfc.Debug("Write PWM on " + iopath.Name + " with " + connector.Value.Value.ToString() + "==>" + setpoint.ToString());
                    }

                    WritePin(iopath, setpoint);
                }
                else if (iopath.MultiConfig == MultiPinConfig.String)
                {
                    // String pins receive the value's text, either through the handle's kept
                    // stream or through a fresh stream for write-only handles.
                    WriteFileContent(iopath, connector.Value.ToString());
                }
                else
                {
                    // Remaining configurations are scaled and clamped by the double WritePin
                    // overload and then written as an integer string.
                    this.WritePin(iopath, connector.Value.Value);
                }
            }
        }

        /// <summary>
        /// Passively allocates a GPIO either as sysDir /sys/class/gpio/gpioXXX/direction resp PinPath1 or as FileStream PinStream1 resp. PinPath1.
        /// If the PinInt of the given FilePinHandle is -1 the PinValue is the GPIO number. For a faster
        /// execution it would make sense to set the PinInt to the GPIO. Means the GPIOIn = PinValue.
        /// If the PinDescription is encoded like GpioIn/dev/w1/slave then it takes the GPIO from pin path
        /// /sys/class/gpio/gpio4/direction then replaced the PinPath1 by /dev/w1/slave and ignores the PinDescription
        /// If GpioOut is set it takes the PinPath1. If the PinDescription contains like GpioIn/sys/class/hwmon/hwmon0/temp1_input
        /// it sets the PinPath1 and ignores the PinDescription.
        /// </summary>
        /// <param name="iopath">The specification of the GPIO. If the IO.PinKind is GpioIn or GpioOut the new GPIO should be set to the given IO.PinPath1,
        /// otherwise the IO.PinPath1 has to be destill from IO.PinDescription which possibly is like GpioIn/sys/class/hwmon/hwmon0/temp1_input</param>
        public void AllocatePin(FilePinHandle iopath)
        {
            if (_trace)
            {
                LogMfc.Debug("AllocatePin " + iopath.ToString());
            }

            // GPIO handles get PinPath1 rebuilt from the Gpio number, so any path set on the
            // handle beforehand is replaced by the sysfs value file.
            if (iopath.MultiConfig == MultiPinConfig.GPIO)
            {
                ParseGpioPath(iopath);
            }

            // For PWM, PinPath1 names a PWM channel directory rather than a single file.
            if (iopath.MultiConfig == MultiPinConfig.PWM)
            {
                // Closes any stream left from an earlier allocation, so reallocating does not keep
                // the old period file open twice.
                if (iopath.PinStream1 != null)
                {
                    ReleasePinStreams(iopath);
                }

                int lastSeparator = iopath.PinPath1.LastIndexOf(Path.DirectorySeparatorChar);

                // A last separator at index 0 or 1, or none at all (-1), leaves no parent
                // directory to check. Examples are "/pwm0" and a bare name, and the handle is left
                // without a stream.
                if (lastSeparator < 2)
                {
                    // Not fully qualified
                    return;
                }

                string pwmDir = iopath.PinPath1.Substring(0, lastSeparator);

                if (Directory.Exists(pwmDir))
                {
                    // Called while PinStream1 is still null, so no stream from this handle is held
                    // on the channel files during this write.
                    WritePin(iopath, iopath.PinMax);

                    if (Directory.Exists(iopath.PinPath1))
                    {
                        // The period file inside the channel directory is opened once and kept in
                        // PinStream1. Later value writes for this handle through WriteFileContent
                        // go into that stream.
                        string pwmSetFile = Path.Combine(iopath.PinPath1, "period");

                        try
                        {
                            // To avoid every time resp. every 500ms for instance reading period file we store it in PinStream1 as ReadWrite
                            iopath.PinStream1 = new FileStream(pwmSetFile, _configMode, FileAccess.ReadWrite, FileShare.ReadWrite);
                        }
                        catch (Exception e)
                        {
                            if (_trace)
                            {
                                LogMfc.Debug("AllocatePin PWM Set File FileStream failed:" + e.Message + " with " + pwmSetFile);
                            }
                        }
                    }
                    else
                    {
                        if (_trace)
                        {
                            LogMfc.Debug("AllocatePin directory does not exist " + iopath.PinPath1);
                        }
                    }
                }
                else
                {
                    if (_trace)
                    {
                        LogMfc.Debug("AllocatePin does not exist " + pwmDir);
                    }
                }
            }
            else
            {
                // Standard GPIO and Single PIN
                WriteFileContent(iopath);

                // Reset PIN to Low
                if (iopath.Direction == PinDirection.Output && iopath.PinStream1 != null)
                {
                    // Only outputs whose PinStream1 opened are reset; the write-only fallback
                    // leaves PinStream1 null and skips this. GPIO and Boolean outputs are driven
                    // to '0'.
                    if (iopath.MultiConfig == MultiPinConfig.GPIO || iopath.MultiConfig == MultiPinConfig.Boolean)
                    {
                        if (_trace)
                        {
                            LogMfc.Debug("AllocatePin reset GPIO Output " + iopath.ToString());
                        }

                        this.WriteGpio(iopath, false);
                    }
                    else if (iopath.MultiConfig != MultiPinConfig.PWM && iopath.MultiConfig != MultiPinConfig.String)
                    {
                        if (_trace)
                        {
                            LogMfc.Debug("AllocatePin reset Output " + iopath.PinMin.ToString() +
                                         " on " + iopath.ToString());
                        }

                        // Other numeric single-file outputs start at PinMin. String outputs are
                        // left untouched.
                        WritePin(iopath, iopath.PinMin);
                    }
                }
            }

            if (_trace)
            {
                LogMfc.Debug("AllocatePin completes " + iopath.ToString());
            }
        }

        /// <summary>
        /// Opens PinStream1, plus PinStream2 for PT1000, and replaces any earlier streams. Used
        /// both by allocation and by the busy-pin timer to reopen a pin from scratch.
        /// </summary>
        private void WriteFileContent(FilePinHandle gpioPath)
        {
            if (gpioPath.PinStream1 != null)
            {
                ReleasePinStreams(gpioPath);
            }
            try
            {
                // Cleared before opening, so a handle that now opens normally stops using the
                // reopen-per-write path in WriteGpio and WriteFileContent.
                gpioPath.PinStream1IsWriteOnly = false;

                // GPIO handles, inputs and inactive pins pass true. OpenFileStream returns null
                // without throwing when the parent directory is missing, which leaves PinStream1
                // null and the flag false.
                gpioPath.PinStream1 = OpenFileStream(gpioPath.PinPath1, gpioPath.MultiConfig == MultiPinConfig.GPIO || gpioPath.Direction == PinDirection.Input || gpioPath.Direction == PinDirection.Inactive);
            }
            catch (Exception ex)
            {
                // If the normal open throws for an output, a write-only open is tried and closed
                // at once. Success only sets PinStream1IsWriteOnly, so PinStream1 stays null and
                // later writes reopen the file each time.
                if (gpioPath.Direction == PinDirection.Output)
                {
                    try
                    {
                        using (FileStream devpath2 = new FileStream(gpioPath.PinPath1, _configMode, FileAccess.Write, FileShare.ReadWrite))
                        {
                            gpioPath.PinStream1IsWriteOnly = true;
                            devpath2.Close();
                        }
                    }
                    catch (Exception ex2)
                    {
                        if (_trace)
                        {
                            LogMfc.Debug("FileStream.WriteOnly failed because " + ex2.Message + " on " + gpioPath.PinPath1);
                        }
                    }
                }
                else if (_trace)
                {
                    LogMfc.Debug("FileStream failed because " + ex.Message + " on " + gpioPath.PinPath1);
                }
            }

            // This sits outside the try above, so an exception from opening PinPath2 propagates to
            // the caller. The second stream is requested with the read/write flag.
            if (gpioPath.MultiConfig == MultiPinConfig.PT1000)
            {
                gpioPath.PinStream2 = OpenFileStream(gpioPath.PinPath2, true);
            }
        }

        /// <summary>
        /// Returns null without throwing when the path has no usable separator or the parent
        /// directory does not exist; otherwise the FileStream constructor may still throw. For
        /// "/sys/x/value" the last separator is at 6, so "/sys/x" is checked.
        /// </summary>
        private FileStream OpenFileStream(string path, bool readwrite)
        {
            int lastSeparator = path.LastIndexOf(Path.DirectorySeparatorChar);

            if (lastSeparator < 2)
            {
                // Not fully qualified
                return null;
            }

            string gpioDir = path.Substring(0, lastSeparator);

            if (Directory.Exists(gpioDir))
            {
                // Both branches open with ReadWrite access and ReadWrite sharing, and only the
                // FileMode field they read differs.
                if (readwrite)
                {
                    return new FileStream(path, _configMode, FileAccess.ReadWrite, FileShare.ReadWrite);
                }
                else
                {
                    return new FileStream(path, _readMode, FileAccess.ReadWrite, FileShare.ReadWrite);
                }
            }
            else
            {
                if (_trace)
                {
                    LogMfc.Debug("OpenFileStream does not exist " + gpioDir);
                }
                return null;
            }
        }

        /// <summary>
        /// Wait till a given IO input reaches a specific state. The polling interval can be chosen.
        /// </summary>
        /// <param name="iopath">The gpioPath where the state would be polled</param>
        /// <param name="waitForUp">true if it waits till return condition is true</param>
        /// <param name="waitMS">Wait time till timeout is -1 for infinity</param>
        /// <param name="sleepMS">polling interval in Ms</param>
        /// <param name="breakNow">Returns if breakNow becomes true</param>
        /// <param name="trace">writes debug traces if set.</param>
        /// <returns>Returns true if waitfor state was reached and false if breakNow or timeout occurred.</returns>
        public bool WaitGpio(FilePinHandle iopath, bool waitForUp, int waitMS, int sleepMS, ref bool breakNow, bool trace)
        {
            // The stream must already exist, because this method does not call AllocatePin itself.
            // Call AllocatePin before waiting.
            if (iopath.PinStream1 == null)
            {
                if (_trace)
                {
                    LogMfc.Debug("WaitGpio(wait) failed because gpio was not initialized with AllocatePin");
                }

                return false;
            }

            if (iopath.MultiConfig != MultiPinConfig.GPIO && iopath.MultiConfig != MultiPinConfig.Boolean)
            {
                if (_trace)
                {
                    LogMfc.Debug("WaitGpio(wait) failed because PinDescription does not contains the path.");
                }

                return false;
            }

            // Elapsed time is measured from this UTC timestamp, so both sleeping and reading count
            // toward waitMS.
            DateTime waitStart = DateTime.UtcNow;
            bool? upNow;
            int elapsedMs;

            // The first read is also preceded by a sleep. Even an input already in the wanted
            // state returns no earlier than one polling interval.
            WaitDurationRead(sleepMS, iopath, waitStart, out upNow, out elapsedMs);

            // A null read, meaning an unreadable file or a character other than '0' or '1', counts
            // as not yet reached, so polling goes on.
            while (!upNow.HasValue || upNow.Value != waitForUp)
            {
                // breakNow is passed by ref, so this reads the caller's variable rather than a
                // copy. It is checked after each unsuccessful read.
                if (breakNow)
                {
                    if (trace)
                    {
                        LogMfc.Debug("WaitGpio(wait) break by customer after " + elapsedMs.ToString() + "ms!");
                    }

                    return false;
                }

                // Timeout is tested only after an unsuccessful read. With sleepMS 100 and waitMS
                // 350, reads happen near 100, 200, 300 and 400 ms, and a match on the 400 ms read
                // still returns true.
                if (elapsedMs >= waitMS)
                {
                    if (trace)
                    {
                        LogMfc.Debug("WaitGpio(wait) break because timeout after " + elapsedMs.ToString() + "ms!");
                    }

                    return false;
                }

                WaitDurationRead(sleepMS, iopath, waitStart, out upNow, out elapsedMs);
            }

            return true;
        }

        /// <summary>
        /// Sleeps, reads, then measures elapsed time in that order, so elapsedMs also includes the
        /// time the read itself took.
        /// </summary>
        private void WaitDurationRead(int sleepMS, FilePinHandle iopath, DateTime waitStart, out bool? upNow, out int elapsedMs)
        {
            Thread.Sleep(sleepMS);

            upNow = ReadGpio(iopath);

            elapsedMs = (int)(DateTime.UtcNow - waitStart).TotalMilliseconds;
        }

        public void ReleasePin(FilePinHandle iopath)
        {
            // Release all resources

            try
            {
                // Any exception is logged when tracing and otherwise swallowed, so releasing never
                // throws to the caller.
                ReleasePinStreams(iopath);
            }
            catch (Exception ex)
            {
                if (_trace)
                {
                    LogMfc.Debug("ReleasePin " + iopath.Name + " but done because " + ex.Message);
                }
            }
        }

        private void ReleasePinStreams(FilePinHandle gpioPath)
        {
            // Close and Dispose run in separate try blocks, so a failing Close still lets Dispose
            // run.
            if (gpioPath.PinStream1 != null)
            {
                if (_trace)
                {
                    LogMfc.Debug("ReleasePin Gpio In/Out Stream " + gpioPath.ToString());
                }

                try
                {
                    gpioPath.PinStream1.Close();
                }
                catch (Exception ex)
                {
                    if (_trace)
                    {
                        LogMfc.Debug("Closing Gpio File not done because:" + ex.Message);
                    }
                }

                try
                {
                    gpioPath.PinStream1.Dispose();
                }
                catch (Exception ex)
                {
                    if (_trace)
                    {
                        LogMfc.Debug("Desposing Gpio File not done because:" + ex.Message);
                    }
                }

                // Setting PinStream1 to null makes ReadGpio and ReadPin reallocate the pin on
                // their next call.
                gpioPath.PinStream1 = null;
            }

            // The second stream, opened for PT1000 handles, is closed and disposed in the same two
            // guarded steps.
            if (gpioPath.PinStream2 != null)
            {
                try
                {
                    gpioPath.PinStream2.Close();
                }
                catch (Exception ex)
                {
                    if (_trace)
                    {
                        LogMfc.Debug("Closing second Gpio File not done because:" + ex.Message);
                    }
                }

                try
                {
                    gpioPath.PinStream2.Dispose();
                }
                catch (Exception ex)
                {
                    if (_trace)
                    {
                        LogMfc.Debug("Desposing second Gpio File not done because:" + ex.Message);
                    }
                }
            }

            if (_trace)
            {
                LogMfc.Debug("ReleasePin completes  " + gpioPath.ToString());
            }
        }

        /// <summary>
        /// Writes a given value to a given GPIO output (true for High and false for Low)
        /// </summary>
        /// <param name="iopath">The Gpio Path to write the value to.</param>
        /// <param name="value">true for setting to high, false for setting to low</param>
        public void WriteGpio(FilePinHandle iopath, bool value)
        {
            if (_trace)
            {
                LogMfc.Debug("WriteGpio to " + value.ToString() + " " + iopath.ToString());
            }
            // Beobachtung: Ohne ulock ließ sich das File von außerhalb nicht löschen
            try
            {
                // Write-only handles get a fresh stream for each write, closed straight away;
                // otherwise the kept PinStream1 is used. If neither applies, nothing is written
                // and nothing is logged.
                if (iopath.PinStream1IsWriteOnly == true)
                {
                    using (FileStream stream = new FileStream(iopath.PinPath1, _configMode, FileAccess.Write, FileShare.ReadWrite))
                    {
                        doWriteGpio(stream, value);

                        stream.Close();
                    }
                }
                else if (iopath.PinStream1 != null)
                {
                    doWriteGpio(iopath.PinStream1, value);

                    // IOSync pins call ModulIO.SyncFat32Linux after each write to the kept stream.
                    if (iopath.Direction == PinDirection.IOSync)
                    {
                        ModulIO.SyncFat32Linux();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged even when tracing is off.
                LogMfc.Debug("WriteGpio " + iopath.Name + " but done because " + ex.Message);
            }

            if (_trace)
            {
                LogMfc.Debug("WriteGpio completes " + iopath.ToString());
            }
        }

        /// <summary>
        /// Low level routine to write a gpio value to a open filestream
        /// </summary>
        /// <param name="stream">The filestream opened before</param>
        /// <param name="value">true for setting to high, false for setting to low</param>
        private static void doWriteGpio(FileStream stream, bool value)
        {
            try
            {
                // streamLock seeks to offset 0, so the single '1' or '0' byte overwrites the first
                // byte of the file. The lock is released in finally even when the write throws.
                streamLock(stream);
                stream.WriteByte(value ? (byte)'1' : (byte)'0');
                stream.Flush();
            }
            finally
            {
                streamUnlock(stream);
            }
        }

        private void WritePin(FilePinHandle iopath, long value)
        {
            // Only PWM handles are handled here. Any other configuration returns without writing
            // or logging.
            if (iopath.MultiConfig != MultiPinConfig.PWM)
            {
                return;
            }

            if (_trace)
            {
                LogMfc.Debug("WritePin to " + value.ToString() + " " + iopath.ToString());
            }

            // To write to a file for PWM IO you need to change the PWM mode first

            try
            {
                // PinPath1 must be a channel directory; a plain file path only produces a trace
                // message.
                if (Directory.Exists(iopath.PinPath1))
                {
                    if (_trace)
                    {
                        LogMfc.Debug("WritePin before convert " + value.ToString() + " " + iopath.PinPath1);
                    }

                    // Each file is opened, written and closed separately. enable is set to 0
                    // before polarity and duty_cycle change and to 1 last, so the channel is
                    // disabled while they are written; period is written as "0".
                    WriteFileContent(Path.Combine(iopath.PinPath1, "period"), "0");
                    WriteFileContent(Path.Combine(iopath.PinPath1, "enable"), "0");
                    WriteFileContent(Path.Combine(iopath.PinPath1, "polarity"), "normal");
                    WriteFileContent(Path.Combine(iopath.PinPath1, "duty_cycle"), value.ToString());
                    WriteFileContent(Path.Combine(iopath.PinPath1, "enable"), "1");
                }
                else
                {
                    if (_trace)
                    {
                        LogMfc.Debug("WritePin failed! Wrong codec  " + iopath.PinPath1);
                    }
                }
            }
            catch (Exception ex)
            {
                if (_trace)
                {
                    LogMfc.Debug("WritePin " + iopath.Name + " but done because " + ex.Message);
                }
            }

            if (_trace)
            {
                LogMfc.Debug("WritePin completes " + iopath.ToString());
            }
        }

        /// <summary>
        /// Writes a double value to a output gpioPath (to a GPIO)
        /// </summary>
        /// <param name="iopath"></param>
        /// <param name="value">Output value.</param>
        public void WritePin(FilePinHandle iopath, double value)
        {
            // May not allocatePin because writes from a different thread
            if (iopath.MultiConfig == MultiPinConfig.PT1000)
            {
                // Invalid argument!
                return;
            }

            try
            {
                double convertedValue;

                if (iopath.MultiConfig == MultiPinConfig.PWM)
                {
                    // value is treated as a percentage of PinMax. PinMax 1000000 and value 25 give
                    // 250000.
                    convertedValue = iopath.PinMax * value / 100;

                    if (_trace)
                    {
                        LogMfc.Debug("Converted PWM " + convertedValue.ToString() + "=" + iopath.PinMax.ToString() + "*" + value.ToString() + " for " + iopath.ToString());
                    }
                }
                else if (iopath.ScaleList != null)
                {
                    // ScaleList converts the value using DecimalPlaces. A null result drops the
                    // write entirely and leaves the pin unchanged.
                    double? converted = iopath.ScaleList.ConvertLineY(value, iopath.DecimalPlaces);

                    if (!converted.HasValue)
                    {
                        return;
                    }

                    if (_trace)
                    {
                        LogMfc.Debug("WritePin scalelist scaling: " + iopath.ToString() + " " + value.ToString() + " to " + converted.ToString());
                    }

                    convertedValue = converted.Value;
                }
                else if (iopath.Scale.HasValue)
                {
                    // Scale multiplies on write while ReadPin divides by it on read. With Scale
                    // 10, writing 2.5 stores "25", and reading "25" back gives 2.5.
                    convertedValue = value * iopath.Scale.Value;

                    if (_trace)
                    {
                        LogMfc.Debug("Converted " + convertedValue.ToString() + "=" + value.ToString() + "*" + iopath.Scale.Value.ToString() + " for " + iopath.ToString());
                    }
                }
                else
                {
                    convertedValue = value;

                    if (_trace)
                    {
                        LogMfc.Debug("Plain value " + convertedValue.ToString() + " for " + iopath.ToString());
                    }
                }

                // Clamps to the handle's PinMin..PinMax after conversion, whichever branch
                // produced the value.
                if (convertedValue < iopath.PinMin)
                {
                    convertedValue = iopath.PinMin;
                }
                else if (convertedValue > iopath.PinMax)
                {
                    convertedValue = iopath.PinMax;
                }

                // The cast truncates toward zero, so 12.9 is written as "12" and -3.7 as "-3".
                string str = ((long)convertedValue).ToString();

                // For PWM handles PinStream1 is the period stream opened by AllocatePin, so the
                // scaled value is written into that file.
                WriteFileContent(iopath, str);
            }
            catch (Exception ex)
            {
                if (_trace)
                {
                    LogMfc.Debug("WritePin " + iopath.Name + " but done because " + ex.Message);
                }
            }

            if (_trace)
            {
                LogMfc.Debug("WritePin completes " + iopath.ToString());
            }
        }

        // Converts a given value to string and writes it to a GPIO
        private void WriteFileContent(FilePinHandle iopath, string str)
        {
            try
            {
                // Same stream choice as WriteGpio: a fresh write-only stream per call, or else the
                // kept PinStream1, with IOSync pins synced afterwards. Failures are logged only
                // when tracing.
                if (iopath.PinStream1IsWriteOnly == true)
                {
                    using (FileStream stream = new FileStream(iopath.PinPath1, _configMode, FileAccess.Write, FileShare.ReadWrite))
                    {
                        WriteStreamContent(stream, str);

                        stream.Close();
                    }
                }
                else if (iopath.PinStream1 != null)
                {
                    WriteStreamContent(iopath.PinStream1, str);

                    if (iopath.Direction == PinDirection.IOSync)
                    {
                        ModulIO.SyncFat32Linux();
                    }
                }
            }
            catch (Exception ex)
            {
                if (_trace)
                {
                    LogMfc.Debug("WritePin " + iopath.Name + " but done because " + ex.Message);
                }
            }
        }

        private void WriteStreamContent(FileStream stream, string str)
        {
            try
            {
                streamLock(stream);
                // Each char is cast to a byte, keeping only its low 8 bits.
                for (int i = 0; i < str.Length; i++)
                {
                    stream.WriteByte((byte)str[i]);
                }
                // Removes leftover bytes from longer earlier content. Writing "50" over "1000"
                // leaves "5000" after the loop, and SetLength(2) makes it "50".
                if (stream.Length != str.Length)
                {
                    stream.SetLength(str.Length);
                }
                stream.Flush();
            }
            finally
            {
                streamUnlock(stream);
            }
        }

        /// <summary>
        /// Reads the state of a GPIO input.
        /// </summary>
        /// <param name="iopath">The pin specification.</param>
        /// <returns>true for high, false for low and null if the state could not be read.</returns>
        public bool? ReadGpio(FilePinHandle iopath)
        {
            // A missing stream triggers AllocatePin, which for GPIO handles also rebuilds
            // PinPath1. null is returned if there is still no stream afterwards.
            if (iopath.PinStream1 == null)
            {
                AllocatePin(iopath);

                if (iopath.PinStream1 == null)
                {
                    return null;
                }
            }

            try
            {
                streamLock(iopath.PinStream1);
                // Only the first byte is examined. Because streamLock has sought to offset 0, each
                // call re-reads the start of the file.
                int readByte = iopath.PinStream1.ReadByte();

                // ReadByte returns -1 at end of file. That case, a zero byte, and any character
                // other than '0' or '1' all give null.
                if (readByte > 0)
                {
                    char state = (char)readByte;

                    if (state == '0')
                    {
                        return false;
                    }

                    if (state == '1')
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogMfc.Debug("ReadGpio " + iopath.Gpio.ToString() + " but done because " + ex.Message);
            }
            finally
            {
                // Unlocking also runs when the read throws, and the method then returns null.
                streamUnlock(iopath.PinStream1);
            }

            return null;
        }

        /// <summary>
        /// Reads a value from a given path with possibly scaling
        /// </summary>
        /// <param name="pinPath">The path for reading</param>
        /// <param name="scale">true if the pin should be scaled</param>
        /// <returns>The value read from Gpio maybe scaled</returns>
        public DoubleN ReadPin(FilePinHandle pinPath, bool scale)
        {
            // Allocation is tried when a stream is missing, for every PWM handle and for inactive
            // pins. The same test is repeated after AllocatePin, so PWM and inactive handles
            // always end here with null.
            if (pinPath.PinStream1 == null ||
                (pinPath.MultiConfig == MultiPinConfig.PT1000 && pinPath.PinStream2 == null) || (pinPath.MultiConfig == MultiPinConfig.PWM) || pinPath.Direction == PinDirection.Inactive)
            {
                AllocatePin(pinPath);

                if (pinPath.PinStream1 == null || (pinPath.MultiConfig == MultiPinConfig.PT1000 && pinPath.PinStream2 == null) || (pinPath.MultiConfig == MultiPinConfig.PWM) || pinPath.Direction == PinDirection.Inactive)
                {
                    if (_trace)
                    {
                        LogMfc.Debug("ReadPin pin not available " + pinPath.ToString());
                    }

                    return (DummyClass)null;
                }
            }

            // Marks the pin busy before reading. The finally block clears it and stops the timer,
            // so the callback acts only while a read is still running.
            BusyPin = pinPath;

            PincSupervisor.StartMs(1000);

            if (_trace)
            {
                LogMfc.Debug("ReadPin attempt to read pin " + pinPath.ToString());
            }

            try
            {
                StringBuilder builder = new StringBuilder();

                // Raw text of PinStream1, up to 200 bytes, taken without any trimming.
                ReadPinWithUnlock(pinPath.PinStream1, builder);

                string strValue1 = builder.ToString();

                // GPIO and Boolean configurations match no case here and end with null;
                // GetPortConnectorValue reads those through ReadGpio instead.
                switch (pinPath.MultiConfig)
                {
                    case MultiPinConfig.Single:
                        {
                            double doubleValue;
                            DoubleN convertedValue = (DoubleN)0;

                            // Empty or unparseable text skips this block, and the method ends with
                            // null.
                            if (strValue1.Length > 0 && ConvertMfc.TryParseAnyDouble(strValue1, out doubleValue))
                            {
                                if (scale)
                                {
                                    if (pinPath.ScaleList != null)
                                    {
                                        // With a ScaleList the raw reading is clamped to
                                        // PinMin..PinMax before ConvertLine. The Scale and
                                        // unscaled paths do not clamp on read.
                                        if (doubleValue > pinPath.PinMax)
                                        {
                                            doubleValue = pinPath.PinMax;
                                        }
                                        else if (doubleValue < pinPath.PinMin)
                                        {
                                            doubleValue = pinPath.PinMin;
                                        }

                                        convertedValue = pinPath.ScaleList.ConvertLine(doubleValue);

                                        if (_trace)
                                        {
                                            LogMfc.Debug("ReadPin Single scaled from scale list " + pinPath.ToString() +
                                                         " to " + convertedValue.ToString() +
                                                         " from " + doubleValue.ToString());
                                        }
                                    }
                                    else if (pinPath.Scale.HasValue)
                                    {
                                        // Inverse of the multiplication in WritePin: a raw 250
                                        // with Scale 10 gives 25.
                                        convertedValue = doubleValue / pinPath.Scale.Value;

                                        if (_trace)
                                        {
                                            LogMfc.Debug("ReadPin Single scaled to " + convertedValue.ToString() +
                                                         " from " + doubleValue.ToString() + "/" +
                                                         pinPath.Scale.Value.ToString());
                                        }
                                    }
                                    else
                                    {
                                        convertedValue = doubleValue;

                                        if (_trace)
                                        {
                                            LogMfc.Debug("ReadPin Single scale ignored " + convertedValue.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    convertedValue = doubleValue;

                                    if (_trace)
                                    {
                                        LogMfc.Debug("Read GPIO discovered " + pinPath.ToString() + " value " +
                                                     convertedValue.ToString());
                                    }
                                }
                                return convertedValue;
                            }
                            else
                            {
                                if (_trace)
                                {
                                    LogMfc.Debug("Read GPIO discovered value " + strValue1);
                                }
                            }
                        }

                        break;

                    case MultiPinConfig.PT1000:
                        {
                            double temperatur1 = 0.0;
                            double spanning1 = 0.0;

                            // The builder is reused for the second file, so the first text is kept
                            // only in strValue1.
                            builder.Clear();

                            this.ReadPinWithUnlock(pinPath.PinStream2, builder);

                            string strValue2 = builder.ToString();

                            if (_trace)
                            {
                                LogMfc.Debug("ReadPin " + strValue1 + "|" + strValue2);
                            }

                            // The second value is parsed with double.TryParse, which uses the
                            // current culture, while the first uses ConvertMfc.TryParseAnyDouble.
                            if (strValue1.Length > 0 && ConvertMfc.TryParseAnyDouble(strValue1, out temperatur1) && strValue2.Length > 0 && double.TryParse(strValue2, out spanning1))
                            {
                                // A second value of 1 or less drops the reading, and the method
                                // returns null. First 1100 and second 1100 give widerstand 1100,
                                // pt 0.1 and value 0.1*(255.8723+0.1*(9.6+0.1*0.878)) ≈ 25.684.
                                if (spanning1 > 1)
                                {
                                    double widerstand = temperatur1 * 1100.0 / spanning1;
                                    double pt = widerstand / 1000.0 - 1.0;
                                    double value = pt * (255.8723 + pt * (9.6 + pt * 0.878));
                                    if (_trace)
                                    {
                                        LogMfc.Debug("PT1000 Analoginput widerstand=" + strValue1 + "|" + strValue2 + "  =" + widerstand.ToString() + " pt=" + pt.ToString() + " value=" + value.ToString());
                                    }

                                    return value;
                                }
                            }
                            else
                            {
                                if (_trace)
                                {
                                    LogMfc.Debug("PT1000 Analog " + strValue1 + " widerstand=" + strValue2 + " parse failed.");
                                }
                            }
                        }

                        break;
                    // String pins return the raw text as it was read, without parsing, scaling or
                    // trimming.
                    case MultiPinConfig.String:
                        return new DoubleN(strValue1);
                }
            }
            catch (Exception ex)
            {
                // Logged regardless of tracing; the finally block still clears the busy state, and
                // the method returns null.
                LogMfc.Debug("Read IO pin failed:" + pinPath.Name + " with " + ex.Message);
            }
            finally
            {
                BusyPin = null;

                PincSupervisor.Stop();
            }

            if (_trace)
            {
                LogMfc.Debug("ReadPin pin incomplete" + pinPath.ToString());
            }

            // Reached for unparsed Single values, rejected PT1000 readings, unmatched
            // configurations and exceptions.
            return (DummyClass)null;
        }

        // Regelmäßige überprüfung nach Weiterbehandlung der IIO ohne Release
        private void CheckPinBusyAlloc(object p)
        {
            // Nothing to do when no read is running, which is the state after each ReadPin's
            // finally block has run.
            if (BusyPin == null)
            {
                return;
            }

            if (_trace)
            {
                LogMfc.Debug("IIO has not been released after completion:" + BusyPin.ToString());
            }

            try
            {
                // Reopens the busy pin's streams, closing the ones the stalled read was using.
                // BusyPin is then cleared, so a later callback does nothing until another read
                // sets it again.
                WriteFileContent(BusyPin);
            }
            catch (Exception ex)
            {
                LogMfc.Debug("Reset PinStreams failed because:" + ex.Message + " from " + BusyPin.ToString());
            }
            finally
            {
                BusyPin = null;
            }
        }

        private void ReadPinWithUnlock(FileStream fs, StringBuilder builder)
        {
            try
            {
                streamLock(fs);
                // A single Read of up to 200 bytes into the shared buffer; each byte is appended
                // as one char, and longer content is cut off.
                int nBytesRead = fs.Read(pt1000Read, 0, 200);

                for (int i = 0; i < nBytesRead; i++)
                {
                    builder.Append((char)pt1000Read[i]);
                }
            }
            finally
            {
                streamUnlock(fs);
            }
        }

        private static void streamUnlock(FileStream fs)
        {
            // A length of int.MaxValue covers the whole file as one region, matching the range
            // locked in streamLock.
            fs.Unlock(0L, 2147483647L);
            // Together, the 2 ms sleeps after locking and after unlocking add about 4 ms to every
            // stream access.
            System.Threading.Thread.Sleep(2);
        }

        private static void streamLock(FileStream fs)
        {
            fs.Lock(0L, 2147483647L);
            System.Threading.Thread.Sleep(2);
            // Seeking to 0 after locking means every kept-open stream reads and writes from the
            // start of the file rather than from where the last access ended.
            fs.Seek(0, SeekOrigin.Begin);
        }

        private void WriteFileContent(string dir, string filename, string text)
        {
            // Joins the directory and file name and hands the result to the path-based overload.
            string filePath = System.IO.Path.Combine(dir, filename);

            WriteFileContent(filePath, text);
        }

        private void WriteFileContent(string filePath, string text)
        {
            if (_trace)
            {
                LogMfc.Debug("WriteFileContent begins " + filePath + " with " + text);
            }

            try
            {
                // A fresh stream for each call, which creates the file if it is missing under
                // OpenOrCreate. It is written and truncated through WriteStreamContent and
                // disposed by the using block.
                using (FileStream stream = new FileStream(filePath, _configMode, FileAccess.ReadWrite, FileShare.ReadWrite))
                {
                    WriteStreamContent(stream, text);
                }
            }
            catch (Exception ex)
            {
                if (_trace)
                {
                    LogMfc.Debug("WriteFileContent " + ex.Message + " writing to " + filePath + " with " + text + " failed.");
                }
            }

            if (_trace)
            {
                LogMfc.Debug("WriteFileContent completes " + filePath + " with " + text);
            }
        }

        private void ParseGpioPath(FilePinHandle iopath)
        {
            string gpioDir;
            // For Gpio 17 this first checks /sys/class/gpio/gpio17.
            string dir = string.Format("gpio{0}", iopath.Gpio);

            gpioDir = System.IO.Path.Combine("/sys/class/gpio", dir);

            // Falls back to the first entry under /sys/class/gpio whose path starts with that
            // directory plus ':'. If none matches, the unmatched directory is kept, and PinPath1
            // points into it anyway.
            if (!Directory.Exists(gpioDir))
            {
                string[] gpiosInSys = Directory.GetDirectories("/sys/class/gpio");

                foreach (string dirInSys in gpiosInSys)
                {
                    if (dirInSys.StartsWith(gpioDir + ':'))
                    {
                        gpioDir = dirInSys;
                        break;
                    }
                }
            }

            // Only PinPath1 is set here, and no direction or export file is written.
            iopath.PinPath1 = System.IO.Path.Combine(gpioDir, "value");

            if (_trace)
            {
                LogMfc.Debug("Parsed gpioPath in " + iopath.Gpio.ToString() + " " + iopath.PinPath1);
            }
        }

    }
}
