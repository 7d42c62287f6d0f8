/*
 * Drives up to sixteen motors behind one gateway module. Requests are CRC-framed byte arrays
 * written through an IProtocolConnector, and each fixed-length answer is checked against the
 * gateway address, the length byte and the echoed command. Callers record per-motor actions with
 * Action, which stores the targets under padlock and queues each action type once. A background
 * worker started by Action drains that queue, groups motors that share a target into low/high bit
 * masks and sends one command per group. The worker runs only while the initialized flag is set,
 * and every answer updates the shared SmiMotorData array in place.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using System.Text;

namespace Lorralor.Assemble.Model.Communication.SMI
{
    /// <summary>
    /// One instance serves one gateway module with motor indexes 0..15. Index i travels as bit i of
    /// a low mask byte when i &lt; 8, and as bit i-8 of a high mask byte otherwise.
    /// </summary>
    public class SmiProcessor
    {
        #region constants

           /// <summary>
           /// Bounds of SmiMotorStatus: -5 is MotorFehler and 7 is AlleAuf.
           /// </summary>
           public const int SMI_STATUS_MIN = -5;
        public const int SMI_STATUS_MAX = 7;

        public const int SMI_GATEWAY_COUNT = 16;
        /// <summary>
        /// Sets the size of every per-motor array. The code splits it as SMI_MOTOR_COUNT / 2 = 8
        /// motors per mask byte.
        /// </summary>
        public const int SMI_MOTOR_COUNT = 16;

        public const int SMI_STEPS_MIN = 1;
        /// <summary>
        /// Besides bounding step requests, 255 is the upper clamp for the accumulated step offset,
        /// the ManuId value stored for an unknown motor, and the all-bits mask 0xFF that sendStop
        /// sends.
        /// </summary>
        public const int SMI_STEPS_MAX = 255;

        #endregion

        #region private datenfelder
        // Motordaten
        private int[] motorstate;
        /// <summary>
        /// Drehung
        /// </summary>
        private byte[] motorrot;
        /// <summary>
        /// Pending action per motor. A later Action call for the same motor replaces an earlier one
        /// not yet sent. The worker resets Rotation, Position, SetPos and finished step requests to
        /// Stop once they have been gathered for sending.
        /// </summary>
        private SmiMotorActions[] motoract;
        /// <summary>
        /// Position target per motor as 0..65535, written by Action and read by storePageTargets
        /// under padlock.
        /// </summary>
        private UInt16[] motorpageright;
        /// <summary>
        /// Pos1
        /// </summary>
        private UInt16[] motorpageleft;
        /// <summary>
        /// Pos2
        /// </summary>
        private UInt16[] motorpagemiddle;
        /// <summary>
        /// Last requested Position percentage (0..100) per motor.
        /// </summary>
        private double[] motorpos;
        /// <summary>
        /// Last requested Rotation percentage per motor; the byte actually sent is kept in
        /// motorrot.
        /// </summary>
        private double[] motorrotpos;
        /// <summary>
        /// Shared status objects indexed by motor number. setMotorInitial swaps entries, so a
        /// reference fetched earlier may later sit at another index.
        /// </summary>
        private SmiMotorData[] motorData;

        /// <summary>
        /// Command byte per SmiMotorActions value 0..10, indexed by the enum value, so the order
        /// must match the enum; for example Rotation = 5 gives 0x16.
        /// </summary>
        private static byte[] enumToAnswerTable = new byte[]
            {
                0x12, // Stop
                0x10, // MoveUp
                0x11, // MoveDown
                0x13, // StepUp
                0x14, // StepDown
                0x16, // Rotation
                0x15, // Position
                0x19, // ToPos1
                0x1A, // ToPos2
                0x29, // SetPos1
                0x2B  // SetPos2
            };

        // Gateway
        private SmiVersionInfo gatewaymodule;
        /// <summary>
        /// Also the lock object for every request/answer pair, so frames from the worker and from
        /// callers never interleave on the line.
        /// </summary>
        private IProtocolConnector devCon;
        /// <summary>
        /// Module address as given; it is passed to the status callback and used in log headers.
        /// </summary>
        private byte devAddress;
        /// <summary>
        /// First byte of every request and the address every answer must carry.
        /// </summary>
        private byte gatewayAddress;
        private string traceHeaderGateway;
        private string traceHeaderGatewayShort;
        /// <summary>
        /// When null, the worker ends as soon as its queue is empty instead of polling for status.
        /// </summary>
        private SmiStatusCallback statusCallback;
        /// <summary>
        /// Action-Queue um statische Werte zusammenzufassen
        /// </summary>
        private Queue<SmiMotorActions> smiActionQueue;
        /// <summary>
        /// The worker loop runs only while this is true, so clearing it ends the worker.
        /// </summary>
        private bool inizialized;
        /// <summary>
        /// The worker sets this on entry and clears it in its finally. Action waits for it to turn
        /// true; Stop and AutoAddressMotors wait for it to turn false.
        /// </summary>
        private bool queueIsRunning;
        /// <summary>
        /// Updated from each valid presence/ready answer, and forced false by failed serial queries
        /// or an invalid status byte. While it is false and a callback exists, the worker keeps
        /// polling.
        /// </summary>
        private bool allMotorsOk;
        private bool trace;
        /// <summary>
        /// Tick count taken at each sendToGateway(byte, int) call.
        /// </summary>
        private long timeDiagBuffer;
        #endregion
        #region threadsafe

        /// <summary>
        /// Guards motoract, motorstate, the target arrays and smiActionQueue between Action and the
        /// worker; device I/O is serialized on devCon instead.
        /// </summary>
        private TraceLockObject padlock = new TraceLockObject("padlock");

        #endregion

        #region construction / destruction

        /// <summary>
        /// Only allocates state; no bytes are sent until Initialize. gatewayAddress is modulAddress
        /// + 0xC0 truncated to a byte, so 1 gives 0xC1 while 0x45 wraps to 0x05.
        /// </summary>
        public SmiProcessor(IProtocolConnector pc, byte modulAddress, SmiStatusCallback statusCallback)
        {
            devAddress = modulAddress;
            gatewayAddress = (byte)(modulAddress + 0xC0);
            traceHeaderGateway = "GW " + devAddress.ToString() + ": ";
            traceHeaderGatewayShort = "GW " + devAddress.ToString();

            devCon = pc;

            motorstate = new int[SMI_MOTOR_COUNT];

            motorstate = new int[SMI_MOTOR_COUNT];
            motorpos = new double[SMI_MOTOR_COUNT];
            motorrotpos = new double[SMI_MOTOR_COUNT];
            motorrot = new byte[SMI_MOTOR_COUNT];
            motorpageright = new UInt16[SMI_MOTOR_COUNT];
            motorpageleft = new UInt16[SMI_MOTOR_COUNT];
            motorpagemiddle = new UInt16[SMI_MOTOR_COUNT];
            // Every slot gets an object up front so later code can index motorData without null
            // checks; new objects start with status Missing.
            motorData = new SmiMotorData[SMI_MOTOR_COUNT];
            for (int i = 0; i < SMI_MOTOR_COUNT; i++)
            {
                motorData[i] = new SmiMotorData();
            }
            this.statusCallback = statusCallback;
            motoract = new SmiMotorActions[SMI_MOTOR_COUNT];
            // Capacity 11 matches the number of real actions, since each action type is queued at
            // most once.
            smiActionQueue = new Queue<SmiMotorActions>(11);
            gatewaymodule = new SmiVersionInfo();
        }

        #endregion

        #region properties

        public bool Initialized => inizialized;

        private void setInitialized(bool value)
        {
            inizialized = value;
        }

        /// <summary>
        /// Enables the extra Debug lines for successful exchanges; failures are logged either way.
        /// </summary>
        public bool Trace
        {
            get { return trace; }
            set { trace = value; }
        }
        #endregion

        #region gateway initial and settings (loading or auto addressing)

        /// <summary>
        /// Runs the start-up sequence: read the gateway version, stop all motors, query presence
        /// and readiness with 0xA0, then read statuses and serial numbers while every present motor
        /// is ready. When allMotorsOk is still false afterwards, auto addressing replaces the
        /// result. Settings (motor address to hex serial number) then move motors to their
        /// configured indexes. The initialized flag is set even when the result is false, so Action
        /// can start the worker afterwards.
        /// </summary>
        public bool Initialize(Dictionary<byte, object> settings)
        {
            bool result = sendReadModulVersion();

            if (result)
            {
                // A failed version read is only logged; the sequence continues.
                LogMfc.Debug(traceHeaderGateway + "found " + gatewaymodule.ToString());
            }
            else
            {
                LogMfc.Debug(traceHeaderGatewayShort + " initial failed");
            }

            // Sent regardless of the version result; its answer also refreshes presence and
            // readiness.
            sendStop();

            // receiveMotorAnswer parses the 0xA0 answer and sets presence, readiness and
            // allMotorsOk.
            result = this.sendToGateway(0xA0, 1000);
            if (result && allMotorsOk)
            {
                result = readAllMotorStatus(false);
            }

            if (result && allMotorsOk)
            {
                // Serial numbers are what applySettings uses to find each motor's current slot.
                result = queryMotorSerialNumbers();
            }

            if (!allMotorsOk)
            {
                // Passing null keeps AutoAddressMotors from overwriting the caller's settings,
                // which are applied below only if it returns true.
                result = AutoAddressMotors(null);
            }

            // Settings are applied only when every earlier step succeeded.
            if (result && settings != null)
            {
                result = this.applySettings(settings);
            }

            if (result)
            {
                // Refreshes statuses after motors may have been readdressed; the result is
                // ignored.
                readAllMotorStatus(false);
            }

            this.setInitialized(true);
            return result;
        }


        /// <summary>
        /// converts the motor address to the motor index
        /// For csv settings
        /// </summary>
        /// <param name="maddress"></param>
        /// <returns></returns>
        public static byte MAddress2Motornr(byte maddress)
        {
            // Addresses 0..15 map to themselves. Anything above, including the administration
            // address 16, maps to motor 0, so MAddress2Motornr(Motornr2MAddress(0)) is 0.
            if (maddress > 15)
                return 0;
            return maddress;
        }
        /// <summary>
        /// con `index start at administration address
        /// </summary>
        /// <param name="motornr"></param>
        /// <returns></returns>
        public static byte Motornr2MAddress(byte motornr)
        {
            // Motor 0 is addressed as 16 and 1..15 stay unchanged; settings dictionaries use the
            // same keys.
            if (motornr == 0)
                return 16; // administration address
            return motornr;

        }
        /// <summary>
        /// Clears the initialized flag and waits for the worker to end, so no queued command
        /// competes with addressing. It then clears all motor data, sends 0x21 and, for up to one
        /// minute, re-polls every 500 ms until every present motor is ready with a serial number.
        /// The previous initialized flag is restored only on the normal path; an exception leaves
        /// it false. With non-null settings, the current serial numbers are written into that
        /// dictionary.
        /// </summary>
        public bool AutoAddressMotors(Dictionary<byte, object> settings)
        {
            bool b = Initialized;
            this.setInitialized(false);
            while (queueIsRunning)
            {
                Thread.Sleep(100);
            }

            bool result = false;
            // Queued action types are dropped, but motoract keeps each motor's last recorded
            // action.
            smiActionQueue.Clear();
            try
            {
                for (int i = 0; i < SMI_MOTOR_COUNT; i++)
                {
                    motorData[i].clear();
                }
                // The 0x21 answer goes through receiveMotorAnswer, so presence and readiness are
                // refreshed just as with 0xA0.
                result = this.sendToGateway(0x21, 1000);
                if (result && allMotorsOk)
                {
                    result = readAllMotorStatus(false);
                }

                if (result && allMotorsOk)
                {
                    result = queryMotorSerialNumbers();
                }
                if (result)
                {
                    // waiting for user manual action
                    long tsStart = DateTime.Now.Ticks;
                    // TimeSpan.TicksPerMinute bounds the wait to 60 s measured with DateTime.Now.
                    // Each pass repeats the presence, status and serial queries, and the loop ends
                    // as soon as allMotorsOk turns true.
                    while (!allMotorsOk && (DateTime.Now.Ticks - tsStart) < TimeSpan.TicksPerMinute)
                    {
                        System.Threading.Thread.Sleep(500);
                        result = this.sendToGateway(0xA0, 1000);
                        if (result && allMotorsOk)
                        {
                            result = readAllMotorStatus(false);
                        }

                        if (result && allMotorsOk)
                        {
                            result = queryMotorSerialNumbers();
                        }
                    }
                    // after a while only successful processed motors are included
                }

                if (result && settings != null)
                {
                    // LoadSettings fills the dictionary from the current motors rather than
                    // applying it.
                    LoadSettings(settings);
                }

                this.setInitialized(b);

            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(traceHeaderGatewayShort + " Auto address error", exc);
            }

            return result;
        }

        /// <summary>
        /// Writes the serial number of each present motor into settings, keyed by motor address;
        /// absent motors get an empty string. Existing keys are overwritten and missing ones added,
        /// so after a successful call keys 1..16 are all present. Nothing is written when the
        /// presence query or any serial query fails. A null dictionary throws once the loop is
        /// reached.
        /// </summary>
        public void LoadSettings(Dictionary<byte, object> settings)
        {
            bool ok = this.sendToGateway(0xA0, 1000);
            if (ok)
            {
                ok = queryMotorSerialNumbers();
            }
            if (ok)
            {
                for (byte i = 0; i < SMI_MOTOR_COUNT; i++)
                {
                    byte maddress = Motornr2MAddress(i);
                    string value;
                    if (motorData[i].MotorPresent)
                    {
                        // Hex without prefix, so serial 0x1A2B3C4D becomes "1A2B3C4D", which
                        // applySettings parses back with NumberStyles.HexNumber.
                        value = motorData[i].SerialNumber.ToString("X");
                    }
                    else
                    {
                        value = string.Empty;
                    }

                    if (settings.ContainsKey(maddress))
                    {
                        settings[maddress] = value;
                    }
                    else
                    {
                        settings.Add(maddress, value);
                    }
                }
            }
        }

        /// <summary>
        /// Moves each motor to the index configured for its serial number, in two passes. First
        /// setMotorInitial swaps each motor into its slot; then motors displaced by a swap are
        /// readdressed to the slot they ended up in. Values that are not hex numbers are skipped
        /// without affecting the result, and a serial of 0 counts as success.
        /// </summary>
        private bool applySettings(Dictionary<byte, object> b)
        {
            int i;
            byte maddress;
            SmiMotorData md;

            bool ok = true;
            // Clearing WasMoved first means the second pass readdresses only motors displaced in
            // this call.
            for (i = 0; i < SMI_MOTOR_COUNT; i++)
            {
                motorData[i].WasMoved = false;
                motorData[i].LastStatusQuery = 0;
            }
            for (maddress = 0; maddress < SMI_MOTOR_COUNT; maddress++)
            {
                // motornr is the settings key (16 for index 0), and maddress is the array index it
                // refers to.
                byte motornr = Motornr2MAddress(maddress);
                if (b.ContainsKey(motornr))
                {
                    uint serialnr = 0;
                    string svalue = b[motornr].ToString();
                    System.Globalization.NumberStyles style;
                    style = System.Globalization.NumberStyles.HexNumber;
                    if (UInt32.TryParse(svalue, style, null, out serialnr))
                    {
                        if (!setMotorInitial(serialnr, maddress))
                        {
                            ok = false;
                            LogMfc.Debug(traceHeaderGatewayShort + " TryParse address " + motornr + " failed serialnr parseSuccess " + serialnr.ToString("X"));
                        }
                    }
                }
            }

            // A motor marked WasMoved now sits in slot i, so it is sent that index. ok ends up
            // holding the result of the last such command.
            for (i = 0; i < SMI_MOTOR_COUNT; i++)
            {
                md = motorData[i];
                if (md.MotorPresent
                    && md.WasMoved)
                {
                    ok = this.sendChangeMotorAdress(md.SerialNumber, (byte)i, md.ManuId);
                }
            }
            return ok;
        }
        /// <summary>
        /// ermittelt den regulären Motorindex aus der SerienNummer bzw. verschiebt den Motorindex
        /// </summary>
        /// <param name="serialnr"></param>
        /// <param name="motornr"></param>
        /// <returns></returns>
        private bool setMotorInitial(UInt32 serialnr, byte motornr)
        {
            // Brings the motor with serialnr to index motornr. Returns true without sending when
            // serialnr is 0 or the slot already holds that serial, and false when no slot has it.
            // Example: slot 2 holds serial A, slot 5 holds B, and B is wanted at 2. B is
            // readdressed to 2 and the two data objects swap; A, now at 5 with WasMoved set, is
            // readdressed later by applySettings.
            int i;
            bool result = false;
            SmiMotorData md = motorData[motornr];
            if (serialnr > 0)
            {
                // hier muss der motorIndex ggf angepasst werden
                if (!md.MotorPresent || md.SerialNumber != serialnr)
                {
                    try
                    {
                        int found = -1;
                        byte manuId = 0;
                        // The first slot holding serialnr wins. Its manuId is taken because the
                        // address-change frame must carry it.
                        for (i = 0; i < SMI_MOTOR_COUNT; i++)
                        {
                            if (motorData[i].SerialNumber == serialnr)
                            {
                                found = i;
                                manuId = motorData[i].ManuId;
                                break;
                            }
                        }
                        if (found < 0)
                        {
                            result = false;
                        }
                        else if (md.MotorPresent)
                        {
                            if (serialnr != md.SerialNumber)
                            {
                                result = sendChangeMotorAdress(serialnr, motornr, manuId);
                                if (result)
                                {
                                    // The objects are swapped rather than copied, so both slots
                                    // keep complete data; only the displaced motor is flagged for
                                    // readdressing.
                                    motorData[motornr] = motorData[found];
                                    motorData[found] = md;
                                    motorData[motornr].WasMoved = false;
                                    motorData[found].WasMoved = true;
                                }
                            }
                        }
                        else
                        {
                            result = sendChangeMotorAdress(serialnr, motornr, manuId);
                            if (result)
                            {
                                // An empty target slot leaves nothing to readdress, so neither
                                // side is flagged and the empty object ends up at the found index.
                                motorData[motornr] = motorData[found];
                                motorData[found] = md;
                                motorData[motornr].WasMoved = false;
                                motorData[found].WasMoved = false;
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        LogMfc.DebugExc(traceHeaderGatewayShort + " setMotorInitial error: ", exc);
                    }

                    return result;
                }
            }
            result = true;
            return result;
        }

        /// <summary>
        /// aktualisiert die verbundenen Motoren und ermittelt die aktuellen Positionen und Informationen
        /// </summary>
        /// <param name="maddress"></param>
        /// <returns></returns>
        public SmiMotorData GetStatus(UInt16 maddress)
        {
            // Refreshes one motor and returns the shared object, so the caller also sees later
            // updates. Address 16 and anything above 15 resolve to index 0. When the presence
            // query fails or the motor is absent, no status is read. A serial of 0 or ManuId 255,
            // the values stored for an unknown motor, triggers a serial query first.
            byte motornr = MAddress2Motornr((byte)maddress);
            SmiMotorData result = motorData[motornr];

            if (sendToGateway(0xA0, 1000)
                && result.MotorPresent)
            {
                if (result.SerialNumber == 0
                    || result.ManuId == SMI_STEPS_MAX)
                {
                    queryMotorSerialNumbers(motornr);
                }
                if (!readMotorStatus(motornr))
                {
                    // readMotorStatus already resets on failure; this resets the returned object
                    // again.
                    result.resetMotor();
                }
            }

            return result;
        }
        #endregion
        #region public methods

        /// <summary>
        /// anfordern der Motoraktion, hier erfolgt keine unmittelbare Umsetzung der Motorbewegung, da diese über die kumulierte Queue angesteuert werden
        /// </summary>
        /// <param name="maddress"></param>
        /// <param name="action"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool Action(UInt16 maddress, SmiMotorActions action, double parameter)
        {
            // Accepts addresses 1..16, where 16 means motor 0; an invalid address throws before
            // the lock is taken. Every later error, including an out-of-range parameter, is caught
            // and logged, and the method still returns true.
            if (maddress < 1 || maddress > SMI_MOTOR_COUNT)
                throw new ArgumentOutOfRangeException("addr", "0<addr<" + SMI_MOTOR_COUNT.ToString());
            // Motoradresse ist evtl abweichend, von der Position, daher ist der Lock entscheidend, das Thread sicher zuzuordnen
            MonitorExt.Enter(padlock);
            int tmax;
            int motornr = MAddress2Motornr((byte)maddress);
            try
            {
                // Each motor keeps only its latest action, so a later call replaces an earlier
                // request that has not been sent yet.
                this.setMotorAction(motornr, action);

                // checks and stores motordata
                if (action == SmiMotorActions.StepUp)
                {
                    // The cast truncates, so 3.9 becomes 3 steps.
                    int steps = (int)parameter;
                    if (steps < 1 || steps > 255)
                        throw new ArgumentOutOfRangeException("steps", "1<steps<255");
                    // Steps accumulate into a net signed offset clamped to -255..255: 250 plus 10
                    // gives 255, and StepDown 20 from 5 gives -15.
                    if (motorstate[motornr] + steps > SMI_STEPS_MAX)
                    {
                        motorstate[motornr] = SMI_STEPS_MAX;
                    }
                    else
                    {
                        motorstate[motornr] += steps;
                    }
                }
                else if (action == SmiMotorActions.StepDown)
                {
                    int steps = (int)parameter;
                    if (steps < 1 || steps > 255)
                        throw new ArgumentOutOfRangeException("steps", "1<steps<255");
                    if (motorstate[motornr] - steps < -255)
                    {
                        motorstate[motornr] = -255;
                    }
                    else
                    {
                        motorstate[motornr] -= steps;
                    }
                }
                else if (action == SmiMotorActions.Rotation)
                {
                    if (parameter < 0 || parameter > 100)
                        throw new ArgumentOutOfRangeException("rotation", "0<rotation<100");
                    motorrotpos[motornr] = parameter;
                    // The percentage is kept, and the byte the motors receive is derived from it.
                    motorrot[motornr] = convertToRotation(parameter);
                }
                else if (action == SmiMotorActions.Position)
                {
                    if (parameter < 0 || parameter > 100)
                        throw new ArgumentOutOfRangeException("pos", "0<pos<100");
                    motorpos[motornr] = parameter;
                    // The percentage is scaled to 0..65535, the form used in Position frames.
                    motorpageright[motornr] = convertTo16BitValue(parameter);
                }
                else if (action == SmiMotorActions.SetPos1)
                {
                    if (parameter < 0 || parameter > 100)
                        throw new ArgumentOutOfRangeException("parameter", "0<parameter<100");
                    motorpageleft[motornr] = convertTo16BitValue(parameter);
                }
                else if (action == SmiMotorActions.SetPos2)
                {
                    if (parameter < 0 || parameter > 100)
                        throw new ArgumentOutOfRangeException("parameter", "0<parameter<100");
                    motorpagemiddle[motornr] = convertTo16BitValue(parameter);
                }


                // Only the action type is queued and the per-motor details stay in the arrays. For
                // example, Position calls for motors 1 and 2 leave one queue entry, and the worker
                // sends both targets when it handles it.
                if (!smiActionQueue.Contains(action))
                {
                    smiActionQueue.Enqueue(action);
                    // Before initialization, actions just wait in the queue; a worker that is
                    // already running picks the new entry up by itself.
                    if (smiActionQueue.Count > 0
                        && inizialized
                        && !queueIsRunning)
                    {
                        Task.Run(() => runningSMI());
                        // Waits up to 100 × 5 ms = 500 ms; a final tmax of 96 logs "start after 20
                        // ms". The worker sets queueIsRunning before it first takes padlock, so
                        // waiting here while holding the lock does not block it.
                        tmax = 100; // 500 ms
                        while (!queueIsRunning && tmax > 0)
                        {
                            tmax--;
                            System.Threading.Thread.Sleep(5);
                        }
                        if ((tmax < 1) || !queueIsRunning)
                        {
                            LogMfc.Debug(traceHeaderGatewayShort + " Gateway busy");
                        }
                        else if (Trace)
                        {
                            LogMfc.Debug(traceHeaderGateway + "start after " + ((100 - tmax) * 5).ToString() + " ms");
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(traceHeaderGatewayShort + " Action error", exc);
            }
            finally
            {
                MonitorExt.Exit(padlock);
            }

            return true;
        }

        private static ushort convertTo16BitValue(double tilt)
        {
            // Hands the 0..100 percent range and the 0..65535 range to MathMfc.RangeValue.
            // GetPercentPosition passes the same ranges swapped and rounds to two decimals for the
            // reverse.
            return (ushort)(MathMfc.RangeValue(tilt, 0, 65535, 0, 100));
        }

        public static double GetPercentPosition(UInt16 parameter)
        {
            return Math.Round(MathMfc.RangeValue(parameter, 0, 100, 0, 65535),2);

        }

        private static byte convertToRotation(double rot)
        {
            // Splits the percentage scale at 50: 50..100 pairs with bytes 0..127 and 0..50 with
            // bytes 128..255, so 50 itself takes the upper branch. GetRotFromTilt uses the same
            // pairs in reverse and picks by the byte's top bit.
            if (rot >= 50)
            {
                return (byte)MathMfc.RangeValue(rot, 0, 127, 50, 100);
            }
            else
            {
                return (byte)MathMfc.RangeValue(rot, 128, 255, 0, 50);
            }
        }

        public static double GetRotFromTilt(byte tilt)
        {
            if (tilt < 128)
            {
                return Math.Round(MathMfc.RangeValue(tilt, 50, 100, 0, 127),2);
            }
            else
            {
                return Math.Round(MathMfc.RangeValue(tilt, 0, 50, 128, 255),2);
            }
        }
        #endregion
        /// <summary>
        /// liest die eigentlichen Motordaten aus und sendet diese
        /// </summary>
        private void runningSmiActions()
        {
            // Worker loop started by Action. Each pass takes one queued action type and gathers
            // the matching motors and parameter under padlock. It then sends outside the lock, so
            // Action can keep adding requests during slow I/O. Send failures are logged and do not
            // stop the loop. The loop ends when the initialized flag is cleared, or, with an empty
            // queue, when all motors are ok or no callback is set.
            queueIsRunning = true;
            try
            {
                SmiMotorActions action;
                byte motorcommand, dlow, dhigh, parameterLow, parameterHigh;
                int pageCounter = 0, i, k;
                byte paramByte;
                byte rotByte;
                UInt16 paramUInt16;
                UInt16? nullableUInt16;

                while (inizialized)
                {
                    // Reset on every pass so values from the previous action cannot leak into the
                    // next frame.
                    action = SmiMotorActions.NULL;
                    motorcommand = 0;
                    dlow = 0;
                    dhigh = 0;
                    parameterLow = 0;
                    parameterHigh = 0;
                    paramByte = 0;
                    rotByte = 0;
                    paramUInt16 = 0;

                    // Counts idle passes; a status poll is attempted once more than 100 passes of
                    // about 5 ms each have gone by.
                    pageCounter++;
                    if (smiActionQueue.Count < 1)
                    {
                        if (allMotorsOk
                            || statusCallback == null)
                        {
                            if (Trace)
                            {
                                LogMfc.Debug(traceHeaderGateway + "Queue completed");
                            }
                            return;
                        }
                        // Polling runs only while some motor is not ok. 0xA0 refreshes presence,
                        // only present motors that are not ready are re-read, and then the whole
                        // array goes to the callback. The counter restarts only when the 0xA0
                        // exchange succeeds, and once allMotorsOk turns true the next idle pass
                        // ends the worker.
                        if (pageCounter > 100 && sendToGateway(0xA0, 1000))
                        {
                            pageCounter = 0;
                            if (smiActionQueue.Count < 1
                                && readAllMotorStatus(true))
                            {
                                if (Trace)
                                {
                                    LogMfc.Debug(traceHeaderGateway + "Queue status update");
                                }
                                statusCallback.Invoke(devAddress, motorData);
                            }
                        }
                        if (smiActionQueue.Count < 1)
                        {
                            System.Threading.Thread.Sleep(5);
                        }
                        continue;
                    }

                    // Dequeuing and gathering share one lock so a concurrent Action cannot change
                    // motoract halfway through.
                    MonitorExt.Enter(padlock);
                    try
                    {
                        // schnell alle Aktionen und Parameter sammeln und von der Queue entfernen
                        action = smiActionQueue.Dequeue();
                        // The enum value indexes the table, so SetPos1 = 9 gives 0x29.
                        motorcommand = enumToAnswerTable[(int)action];

                        if (Trace)
                        {
                            LogMfc.Debug(traceHeaderGateway + "queued action " + action);
                        }

                        if (action == SmiMotorActions.Rotation)
                        {
                            rotByte = storeActHandledMotorParam(ref dlow, ref dhigh);
                        }
                        else if (action == SmiMotorActions.Position)
                        {
                            storePageTargets(action, motorpageright, ref dlow, ref dhigh, ref parameterLow, ref parameterHigh, ref paramUInt16);
                        }
                        else if (action == SmiMotorActions.SetPos1)
                        {
                            storePageTargets(action, motorpageleft, ref dlow, ref dhigh, ref parameterLow, ref parameterHigh, ref paramUInt16);
                        }
                        else if (action == SmiMotorActions.SetPos2)
                        {
                            storePageTargets(action, motorpagemiddle, ref dlow, ref dhigh, ref parameterLow, ref parameterHigh, ref paramUInt16);
                        }
                        else
                        {
                            // Step actions return the step count to send; other actions return 0
                            // and only fill the masks.
                            paramByte = storeActHandledMotorState(action, ref dlow, ref dhigh);
                        }

                    }
                    catch (Exception exc)
                    {
                        LogMfc.DebugExc(traceHeaderGatewayShort + " Action error", exc);
                    }
                    finally
                    {
                        MonitorExt.Exit(padlock);
                    }

                    // Nothing is sent when no motor is still marked with this action.
                    if (dlow > 0 || dhigh > 0)
                    {
                        if (motorcommand > 0
                            && action != SmiMotorActions.NULL)
                        {
                            // paramByte is non-zero only for step actions. Each round sends the
                            // common step count to all marked motors and then recomputes, so
                            // motors whose offset has reached zero drop out and unequal requests
                            // go out as several smaller steps.
                            if (paramByte > 0)
                            {
                                while (paramByte > 0
                                    && (dlow > 0 || dhigh > 0))
                                {
                                    try
                                    {
                                        sendToMotors(motorcommand, dlow, dhigh, paramByte);
                                    }
                                    catch (Exception exc)
                                    {
                                        LogMfc.DebugExc(traceHeaderGatewayShort + " send failed", exc);
                                    }

                                    MonitorExt.Enter(padlock);
                                    try
                                    {
                                        paramByte = storeActHandledMotorState(action, ref dlow, ref dhigh);
                                    }
                                    catch (Exception exc)
                                    {
                                        LogMfc.DebugExc(traceHeaderGatewayShort + " Action error", exc);
                                    }
                                    finally
                                    {
                                        MonitorExt.Exit(padlock);
                                    }
                                }
                            }
                            else if (action == SmiMotorActions.Position)
                            {
                                // One frame per distinct target value: after each send,
                                // storePageTargets takes out the next group until no Position
                                // request is left.
                                while (dlow > 0 || dhigh > 0)
                                {
                                    try
                                    {
                                        // This overload places the low and high byte of the target
                                        // after the masks.
                                        sendToMotors(motorcommand, dlow, dhigh, parameterLow, parameterHigh);
                                    }
                                    catch (Exception exc)
                                    {
                                        LogMfc.DebugExc(traceHeaderGatewayShort + " send failed", exc);
                                    }

                                    MonitorExt.Enter(padlock);
                                    try
                                    {
                                        storePageTargets(action, motorpageright, ref dlow, ref dhigh, ref parameterLow, ref parameterHigh, ref paramUInt16);
                                    }
                                    catch (Exception exc)
                                    {
                                        LogMfc.DebugExc(traceHeaderGatewayShort + " Action error", exc);
                                    }
                                    finally
                                    {
                                        MonitorExt.Exit(padlock);
                                    }
                                }
                            }
                            else if (action == SmiMotorActions.Rotation)
                            {
                                // Same grouping by rotation byte; rotByte belongs to the group
                                // taken out last.
                                while (dlow > 0 || dhigh > 0)
                                {
                                    try
                                    {
                                        sendToMotors(motorcommand, dlow, dhigh, rotByte);
                                    }
                                    catch (Exception exc)
                                    {
                                        LogMfc.DebugExc(traceHeaderGatewayShort + " send failed", exc);
                                    }

                                    MonitorExt.Enter(padlock);
                                    try
                                    {
                                        rotByte = storeActHandledMotorParam(ref dlow, ref dhigh);
                                    }
                                    catch (Exception exc)
                                    {
                                        LogMfc.DebugExc(traceHeaderGatewayShort + " Action error", exc);
                                    }
                                    finally
                                    {
                                        MonitorExt.Exit(padlock);
                                    }
                                }
                            }
                            else if (action == SmiMotorActions.SetPos1)
                            {
                                while (dlow > 0 || dhigh > 0)
                                {
                                    try
                                    {
                                        // SetPos1 goes motor by motor: each marked motor gets the
                                        // target, and the value read back is stored as MotorPos1.
                                        // A null answer keeps the previous value.
                                        for (i = 0; i < SMI_MOTOR_COUNT / 2; i++)
                                        {
                                            if (Bits.IsBitSet(dlow, i))
                                            {
                                                nullableUInt16 = runPagedPosMotor(motorcommand, (byte)i, parameterLow, parameterHigh);
                                                if (nullableUInt16 != null)
                                                    motorData[i].MotorPos1 = nullableUInt16;
                                            }
                                            if (Bits.IsBitSet(dhigh, i))
                                            {
                                                k = i + 8;
                                                nullableUInt16 = runPagedPosMotor(motorcommand, (byte)k, parameterLow, parameterHigh);
                                                if (nullableUInt16 != null)
                                                    motorData[k].MotorPos1 = nullableUInt16;
                                            }
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        LogMfc.DebugExc(traceHeaderGatewayShort + " send failed", exc);
                                    }

                                    MonitorExt.Enter(padlock);
                                    try
                                    {
                                        storePageTargets(action, motorpageleft, ref dlow, ref dhigh, ref parameterLow, ref parameterHigh, ref paramUInt16);
                                    }
                                    catch (Exception exc)
                                    {
                                        LogMfc.DebugExc(traceHeaderGatewayShort + " Action error", exc);
                                    }
                                    finally
                                    {
                                        MonitorExt.Exit(padlock);
                                    }
                                }
                            }
                            else if (action == SmiMotorActions.SetPos2)
                            {
                                while (dlow > 0 || dhigh > 0)
                                {
                                    try
                                    {

                                        // As for SetPos1, but the value read back goes to
                                        // MotorPos2.
                                        for (i = 0; i < SMI_MOTOR_COUNT / 2; i++)
                                        {
                                            if (Bits.IsBitSet(dlow, i))
                                            {
                                                nullableUInt16 = runPagedPosMotor(motorcommand, (byte)i, parameterLow, parameterHigh);
                                                if (nullableUInt16 != null)
                                                    motorData[i].MotorPos2 = nullableUInt16;
                                            }
                                            if (Bits.IsBitSet(dhigh, i))
                                            {
                                                k = i + 8;
                                                nullableUInt16 = runPagedPosMotor(motorcommand, (byte)k, parameterLow, parameterHigh);
                                                if (nullableUInt16 != null)
                                                    motorData[k].MotorPos2 = nullableUInt16;
                                            }
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                        LogMfc.DebugExc(traceHeaderGatewayShort + " send failed", exc);
                                    }


                                    MonitorExt.Enter(padlock);
                                    try
                                    {
                                        storePageTargets(action, motorpagemiddle, ref dlow, ref dhigh, ref parameterLow, ref parameterHigh, ref paramUInt16);
                                    }
                                    catch (Exception exc)
                                    {
                                        LogMfc.DebugExc(traceHeaderGatewayShort + " Action error", exc);
                                    }
                                    finally
                                    {
                                        MonitorExt.Exit(padlock);
                                    }
                                }
                            }
                            else
                            {
                                // Other actions, such as MoveUp, MoveDown, ToPos1, ToPos2 and
                                // Stop, send their masks once with no data byte.
                                try
                                {
                                    sendToMotors(motorcommand, dlow, dhigh);
                                }
                                catch (Exception exc)
                                {
                                    LogMfc.DebugExc(traceHeaderGatewayShort + " send failed", exc);
                                }
                            }

                        }
                    }
                }
                return;
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(traceHeaderGatewayShort + " Error", exc);
            }
            finally {
                // Cleared on every exit path, including exceptions, so Stop and AutoAddressMotors
                // do not wait forever.
                queueIsRunning = false;
            }
            return;
        }
        // die aktuell gesetzten Motorpositionen werden einmalig zum senden gesammelt
        private void storePageTargets(SmiMotorActions action, UInt16[] motorPage, ref byte dlow, ref byte dhigh, ref byte pagl, ref byte pagh, ref ushort page)
        {
            // Takes out one group. The first motor marked with action, checked in the order 0, 8,
            // 1, 9 and so on, fixes the value; every other marked motor with the same value joins
            // its mask, and all joined motors are reset to Stop. Example: motors 1 and 9 want
            // 0x8000 and motor 3 wants 0x4000. The first call yields masks 0x02/0x02 with 0x8000,
            // the second 0x08/0x00 with 0x4000, the third empty masks. With empty masks, pagl,
            // pagh and page keep their previous values.
            UInt16? nullableUInt16 = null;
            dlow = 0;
            dhigh = 0;

            for (int i = 0; i < SMI_MOTOR_COUNT / 2; i++)
            {
                int k = i + 8;
                if (motoract[i] == action)
                {
                    if (nullableUInt16 != null)
                    {
                        if ((UInt16)nullableUInt16 == motorPage[i])
                        {
                            dlow = Bits.SetBit(dlow, i, true);
                            setMotorAction(i, SmiMotorActions.Stop);
                        }
                    }
                    else
                    {
                        nullableUInt16 = (UInt16)motorPage[i];
                        dlow = Bits.SetBit(dlow, i, true);
                        setMotorAction(i, SmiMotorActions.Stop);
                    }
                }
                if (motoract[k] == action)
                {
                    if (nullableUInt16 != null)
                    {
                        if ((UInt16)nullableUInt16 == motorPage[k])
                        {
                            dhigh = Bits.SetBit(dhigh, i, true);
                            setMotorAction(k, SmiMotorActions.Stop);
                        }
                    }
                    else
                    {
                        nullableUInt16 = (UInt16)motorPage[k];
                        dhigh = Bits.SetBit(dhigh, i, true);
                        setMotorAction(k, SmiMotorActions.Stop);
                    }
                }
            }
            if (nullableUInt16 != null)
            {
                page = (UInt16)nullableUInt16;
                getLowHigh((UInt16)nullableUInt16, out pagl, out pagh);
            }
            return;
        }
        // einzelbyte wert für SMIMCU wird zusammen gesammelt
        private static void getLowHigh(UInt16 page, out byte pagl, out byte pagh)
        {
            // Low byte first: 0x1234 yields pagl 0x34 and pagh 0x12.
            pagl = (byte)page;
            pagh = (byte)(page >> 8);
            return;
        }
        // Drehung aller Motoren in einem Byte wird zusammen gesammelt
        private byte storeActHandledMotorParam(ref byte dlow, ref byte dhigh)
        {
            // Same grouping as storePageTargets, but over motorrot for Rotation. Returns 0
            // together with empty masks when no motor is marked.
            byte? rot = null;
            dlow = 0;
            dhigh = 0;

            for (int i = 0; i < SMI_MOTOR_COUNT / 2; i++)
            {
                int k = i + 8;
                if (motoract[i] == SmiMotorActions.Rotation)
                {
                    if (rot != null)
                    {
                        if ((byte)rot == motorrot[i])
                        {
                            dlow = Bits.SetBit(dlow, i, true);
                            setMotorAction(i, SmiMotorActions.Stop);
                        }
                    }
                    else
                    {
                        rot = motorrot[i];
                        dlow = Bits.SetBit(dlow, i, true);
                        setMotorAction(i, SmiMotorActions.Stop);
                    }
                }
                if (motoract[k] == SmiMotorActions.Rotation)
                {
                    if (rot != null)
                    {
                        if ((byte)rot == motorrot[k])
                        {
                            dhigh = Bits.SetBit(dhigh, i, true);
                            setMotorAction(k, SmiMotorActions.Stop);
                        }
                    }
                    else
                    {
                        rot = motorrot[k];
                        dhigh = Bits.SetBit(dhigh, i, true);
                        setMotorAction(k, SmiMotorActions.Stop);
                    }
                }
            }
            if (rot != null)
            {
                return (byte)rot;
            }
            else
            {
                return 0;
            }
        }
        // Einzelbyte Wert für SMIMCU wird zusammen gesammelt
        private byte storeActHandledMotorState(SmiMotorActions action, ref byte dlow, ref byte dhigh)
        {
            // For step actions, picks the smallest remaining offset among marked motors with the
            // right sign, subtracts it from each of them and returns it as the step count. Marked
            // motors with no offset left in that direction are reset to Stop. Example, StepUp with
            // offsets 10 and 4: the first call returns 4 and leaves 6 and 0; the second stops the
            // second motor and returns 6; the third leaves the masks empty. Other actions only
            // fill their masks and return 0.
            int dest = 0;
            dlow = 0;
            dhigh = 0;

            if (action == SmiMotorActions.StepDown)
            {
                // Offsets here are negative. Starting from -255, the largest one found is the one
                // closest to zero, so -30 and -12 give -12.
                dest = -SMI_STEPS_MAX;
                for (int i = 0; i < SMI_MOTOR_COUNT / 2; i++)
                {
                    int k = i + SMI_MOTOR_COUNT / 2;
                    if (motoract[i] == action)
                    {
                        if (motorstate[i] < 0)
                        {
                            // eine generelle Abwärtsbewegung geht vorsichtiger
                            if (motorstate[i] > dest)
                                dest = motorstate[i];
                        }
                        else
                        {
                            setMotorAction(i, SmiMotorActions.Stop);
                        }
                    }
                    if (motoract[k] == action)
                    {
                        if (motorstate[k] < 0)
                        {
                            if (motorstate[k] > dest)
                                dest = motorstate[k];
                        }
                        else
                        {
                            setMotorAction(k, SmiMotorActions.Stop);
                        }
                    }
                }
                // reduce offset to zero bis the lowest offset is in motor range
                // if single value is out of motor range, the single motor action will be stopped
                storeActHandledMotorstate(action, ref dlow, ref dhigh, dest);
                // Subtracting the negative dest moved each offset up toward zero; flipping the
                // sign hands the caller a positive step count.
                dest = -dest;
            }
            else if (action == SmiMotorActions.StepUp)
            {
                dest = SMI_STEPS_MAX;
                for (int i = 0; i < SMI_MOTOR_COUNT / 2; i++)
                {
                    int k = i + SMI_MOTOR_COUNT / 2;
                    if (motoract[i] == action)
                    {
                        if (motorstate[i] > 0)
                        {
                            // eine generelle Aufwärtsbewegung geht vorsichtiger
                            if (motorstate[i] < dest)
                                dest = motorstate[i];
                        }
                        else
                        {
                            setMotorAction(i, SmiMotorActions.Stop);
                        }
                    }
                    if (motoract[k] == action)
                    {
                        if (motorstate[k] > 0)
                        {
                            if (motorstate[k] < dest)
                                dest = motorstate[k];
                        }
                        else
                        {
                            setMotorAction(k, SmiMotorActions.Stop);
                        }
                    }
                }
                // reduce offset to zero until the lowest offset is in motor range
                // if single value is out of motor range, the single motor action will be stopped
                storeActHandledMotorstate(action, ref dlow, ref dhigh, dest);
            }
            else
            {
                // Non-step actions keep their motoract, so the masks contain every motor currently
                // marked with this action.
                for (int i = 0; i< SMI_MOTOR_COUNT / 2; i++)
                {
                    int k = i + SMI_MOTOR_COUNT / 2;
                    if (motoract[i] == action)
                    {
                        dlow = Bits.SetBit(dlow, i, true);
                    }
                    if (motoract[k] == action)
                    {
                        dhigh = Bits.SetBit(dhigh, i, true);
                    }
                }
            }

            return (byte)dest;
        }
        /// <summary>
        /// den gewünschten Schritt für jeden registrierten Motor zu 0 bzw. kleinster gefundenem SMIMCU-Schritt annähern
        /// </summary>
        /// <param name="action"></param>
        /// <param name="dlow"></param>
        /// <param name="dhigh"></param>
        /// <param name="stepSize"></param>
        private void storeActHandledMotorstate(SmiMotorActions action, ref byte dlow, ref byte dhigh, int stepSize)
        {
            // Only motors whose offset points the same way as stepSize are still marked, and
            // stepSize has the smallest magnitude among them, so each offset moves toward zero
            // without crossing it.
            for (int j = 0; j < SMI_MOTOR_COUNT / 2; j++)
            {
                int k = j + SMI_MOTOR_COUNT / 2;
                if (motoract[j] == action)
                {
                    motorstate[j] -= stepSize;
                    dlow = Bits.SetBit(dlow, j, true);
                }
                if (motoract[k] == action)
                {
                    motorstate[k] -= stepSize;
                    dhigh = Bits.SetBit(dhigh, j, true);
                }
            }
        }

        /// <summary>
        /// Halts all motors, ends the worker by clearing the initialized flag, drops queued actions
        /// and blocks until the worker has exited. Action restarts it only after the flag is set
        /// again.
        /// </summary>
        public void Stop()
        {
            sendStop();
            this.setInitialized(false);
            smiActionQueue.Clear();
            while (queueIsRunning)
            {
                System.Threading.Thread.Sleep(5);
            }
        }

        /// <summary>
        /// stoppt alle Motoren
        /// </summary>
        private void sendStop()
        {
            try
            {
                // 0xFF in both mask bytes selects all sixteen motors; the answer also refreshes
                // presence and readiness.
                this.sendToMotors(0x12, (byte)SMI_STEPS_MAX, (byte)SMI_STEPS_MAX);
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(traceHeaderGatewayShort + " Stop error", exc);
            }
        }

        private void setMotorAction(int motor, SmiMotorActions action)
        {
            motoract[motor] = action;
        }

        #region smi answer transmission

        private bool sendToGateway(byte command)
        {
            // Frame layout shared by all senders: gateway address, total length minus 2 (3 for
            // this 5-byte frame), command, payload, then two zero bytes reserved for the CRC. No
            // answer is read here; the caller reads it while holding devCon.
            byte[] com = new byte[] {
                gatewayAddress,
                3,
                command,
                0x00,
                0x00
            };
            return sendToGateway(com);
        }

        private bool sendToGateway(byte command, byte motor)
        {
            // Adds a motor index byte, which the answers read after this frame echo at index 3.
            byte[] com = new byte[] {
                gatewayAddress,
                4,
                command,
                motor,
                0x00,
                0x00
            };
            return sendToGateway(com);
        }

        private bool sendToGateway(byte command, byte motor, byte datalow, byte datahigh)
        {
            // Carries a motor index and a 16-bit value, low byte first. runPagedPosMotor uses it
            // and reads the result back through getPagedPos.
            byte[] com = new byte[]
                {
                    gatewayAddress,
                    6,
                    command,
                    motor,
                    datalow,
                    datahigh,
                    0x00,
                    0x00
                };
            return sendToGateway(com);
        }

        private bool sendToGateway(byte command, int timeout)
        {
            // The answer is parsed by receiveMotorAnswer as presence/ready masks; this overload
            // carries the 0xA0 and 0x21 requests.
            timeDiagBuffer = DateTime.Now.Ticks;
            byte[] com = new byte[] {
                gatewayAddress,
                3,
                command,
                0x00,
                0x00
            };
            return sendToMotors(com, timeout);
        }

        private bool sendToMotors(byte command, byte motorlow, byte motorhigh)
        {
            // The mask bytes address motors 0..7 and 8..15 bit by bit.
            byte[] com = new byte[] {
                gatewayAddress,
                5,
                command,
                motorlow, //0=all, bitwise
                motorhigh, //0=all, bitwise
                0x00,
                0x00
            };
            return sendToMotors(com);
        }

        private bool sendToMotors(byte command, byte motorlow, byte motorhigh, byte data)
        {
            byte[] com = new byte[]
                {
                    gatewayAddress,
                    6,
                    command,
                    motorlow,
                    motorhigh,
                    data,
                    0x00,
                    0x00
                };
            return sendToMotors(com);
        }

        private bool sendToMotors(byte command, byte motorlow, byte motorhigh, byte motorpos, byte motornr)
        {
            // Masks followed by two data bytes; the worker passes the low and high byte of a
            // Position target.
            byte[] com = new byte[] {
                gatewayAddress,
                7,
                command,
                motorlow, //0=all, bitwise
                motorhigh, //0=all, bitwise
                motorpos,
                motornr,
                0x00,
                0x00
            };
            return sendToMotors(com);
        }

        private bool sendChangeMotorAdress(UInt32 serialnr, byte newMotorIndex, byte manuId)
        {
            // Tells the motor with this serial number its new index; the gateway must echo the
            // command, serial, index and manuId. The serial byte order is whatever
            // ArrayExt.ConvertUintToByteArray produces.
            byte[] serial = ArrayExt.ConvertUintToByteArray(serialnr);
            byte[] com = new byte[] {
                gatewayAddress,
                9,
                35,
                serial[0],
                serial[1],
                serial[2],
                serial[3],
                newMotorIndex,
                manuId,
                0x00,
                0x00
            };

            Lorralor.Assemble.Model.Compatibility.LogMfc.Debug(string.Format(traceHeaderGateway + " serial {0}, neuer Adr {1}", serialnr.ToString("X"), newMotorIndex));

            // Up to three attempts; only the third waits 50 ms first.
            bool result = sendToGateway(com, 1000);
            if (!result)
            {
                result = sendToGateway(com, 1000);
            }
            if (!result)
            {
                System.Threading.Thread.Sleep(50);
                result = sendToGateway(com, 1000);
            }

            return result;
        }

        private bool sendToGateway(byte[] bytes)
        {
            // The CRC is computed into the frame before it is written.
            ArrayExt.ComputeCrc16SMI(bytes);

            // Pending input is discarded so an earlier unread answer cannot be taken as the reply;
            // nothing is written when discarding fails.
            return devCon.DiscardBuffer()
                && devCon.WriteBytes(bytes);
        }

        private bool sendToGateway(byte[] bytes, int timeout)
        {
            // Holds devCon across the write and the read so the answer belongs to this request. A
            // write failure or an exception yields false.
            Monitor.Enter(devCon);
            try
            {
                if (sendToGateway(bytes))
                {
                    return receiveGatewayAnswer(bytes, timeout);
                }
                else
                {
                    LogMfc.Debug(traceHeaderGatewayShort + " SmiGeneralCommand: send failed");
                }
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(traceHeaderGatewayShort + " SmiGeneralCommand: exception", exc);
            }
            finally
            {
                Monitor.Exit(devCon);
            }
            return false;
        }

        private bool sendToMotors(byte[] bytes)
        {
            return sendToMotors(bytes, 1000);
        }

        private bool sendToMotors(byte[] bytes, int timeout)
        {
            // Like the gateway variant, but the answer is checked against the command at index 2
            // and parsed into motor masks.
            Monitor.Enter(devCon);
            try
            {
                if (sendToGateway(bytes))
                {
                    return receiveMotorAnswer(bytes[2], timeout);
                }
                else
                {
                    LogMfc.Debug(traceHeaderGatewayShort + " SmiMoveMotorCommand: send failed");
                }
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(traceHeaderGatewayShort + " SmiMoveMotorCommand: exception", exc);
            }
            finally
            {
                Monitor.Exit(devCon);
            }

            return false;
        }

        private bool receiveGatewayAnswer(byte[] bytes, int timeout)
        {
            // Expects an 11-byte echo and compares bytes 2..8 with the request, so the request
            // must be at least 9 bytes long; the address-change frame is 11. On a mismatch both
            // frames are traced.
            byte[] read = new byte[11];
            bool result = false;
            if (devCon.ReadBytes(read, 0, read.Length, timeout))
            {
                if (read.CheckCrc16SMI()
                    && read[0] == gatewayAddress
                    && read[1] == (read.Length - 2)
                    && read[2] == bytes[2]
                    && read[3] == bytes[3]
                    && read[4] == bytes[4]
                    && read[5] == bytes[5]
                    && read[6] == bytes[6]
                    && read[7] == bytes[7]
                    && read[8] == bytes[8]
                    )
                {
                    result = true;
                    if (Trace)
                    {
                        LogMfc.Debug(traceHeaderGateway + "GatewayAnswer ok");
                    }
                }
                else
                {
                    LogMfc.TraceBytes(bytes, 0, bytes.Length, traceHeaderGatewayShort + " requested Bytes");
                    LogMfc.TraceBytes(read, 0, read.Length, traceHeaderGatewayShort + " received Bytes");
                }
            }
            else
            {
                LogMfc.Debug(traceHeaderGatewayShort + " GatewayAnswer: read failed ");
            }
            return result;
        }

        private bool receiveMotorAnswer(byte motorCommand, int timeout)
        {
            // Bytes 3/4 are presence masks and bytes 5/6 readiness masks for motors 0..7 and
            // 8..15, so byte 3 = 0x05 marks motors 0 and 2 present. The return value reports a
            // valid answer, not readiness; an invalid answer leaves the motor data and allMotorsOk
            // as they were.
            byte[] read1 = new byte[9];
            // Antwort im Hexformat z.B. C0 07 0F FF FF 00 00 CRC CRC
            int i, k;
            bool result;
            bool ok = false;

            // allMotorsOk becomes true only if every present motor is ready, which includes the
            // case of no motor present.
            result = true;
            if (devCon.ReadBytes(read1, 0, read1.Length, timeout))
            {
                if (read1.CheckCrc16SMI()
                    && read1[0] == gatewayAddress
                    && read1[1] == (read1.Length - 2)
                    && read1[2] == motorCommand)
                {
                    for (i = 0; i < SMI_MOTOR_COUNT / 2; i++)
                    {
                        k = i + SMI_MOTOR_COUNT / 2;
                        motorData[i].MotorPresent = Bits.IsBitSet(read1[3], i);
                        motorData[k].MotorPresent = Bits.IsBitSet(read1[4], i);
                        
                        motorData[i].MotorReady = Bits.IsBitSet(read1[5], i);
                        motorData[k].MotorReady = Bits.IsBitSet(read1[6], i);

                        // A present but busy motor keeps its data but makes the answer count as
                        // not ok.
                        if (motorData[i].MotorPresent)
                        {
                            if (!motorData[i].MotorReady)
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            // Absent motors are fully cleared, including the ManuId value 255 that
                            // marks an unknown motor.
                            motorData[i].clear();
                        }

                        if (motorData[k].MotorPresent)
                        {
                            if (!motorData[k].MotorReady)
                            {
                                result = false;
                            }
                        }
                        else
                        {
                            motorData[k].clear();
                        }
                    }
                    ok = true;
                    allMotorsOk = result;
                    if (Trace)
                    {
                        LogMfc.Debug(traceHeaderGateway + "MotorAnswer ok");
                    }
                }
                else
                {
                    LogMfc.TraceBytes(read1, 0, read1.Length, traceHeaderGatewayShort + " got MotorCommand " + motorCommand.ToString("X"));
                }
            }
            else
            {
                LogMfc.TraceBytes(read1, 0, read1.Length, traceHeaderGatewayShort + " Comand=0x" + motorCommand.ToString("X") + " failed, answer ");
            }

            return ok;
        }

        #endregion


        private bool sendReadModulVersion()
        {
            // Sends 0x20 and expects a 9-byte answer whose bytes 3..6 fill the version record. Ok
            // is cleared first, so a failed read prints "??".
            Monitor.Enter(devCon);
            try
            {
                gatewaymodule.Ok = false;
                if (sendToGateway(0x20))
                {
                    byte[] read = new byte[9];
                    if (devCon.ReadBytes(read, 0, read.Length, 1000))
                    {
                        if (read.CheckCrc16SMI()
                            && read[0] == gatewayAddress
                            && read[1] == (read.Length - 2)
                            && read[2] == 0x20)
                        {
                            gatewaymodule.Ok = true;
                            gatewaymodule.Hard = (char)read[3];
                            gatewaymodule.Haupt = read[4];
                            gatewaymodule.Neben = read[5];
                            gatewaymodule.Rev = (char)read[6];

                            if (Trace)
                            {
                                LogMfc.Debug(traceHeaderGateway + "Version ok " + gatewaymodule.ToString());
                            }

                            return true;
                        }
                        else
                        {
                            LogMfc.TraceBytes(read, 0, read.Length, traceHeaderGatewayShort + " GW version read receive failed");
                        }
                    }
                    else
                    {
                        LogMfc.TraceBytes(read, 0, read.Length, traceHeaderGatewayShort + " GW version read receive failed");
                    }
                }
                else
                {
                    LogMfc.Debug(traceHeaderGatewayShort + " GW version read send failed");
                }
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(traceHeaderGatewayShort + " GW version read failed", exc);
            }
            finally
            {
                Monitor.Exit(devCon);
            }
            if (Trace)
            {
                LogMfc.Debug(traceHeaderGatewayShort + " GW version read failed");
            }
            return false;
        }

        private bool readAllMotorStatus(bool testRequestModulVersion)
        {
            // With the flag false, every present motor is read; with true, only present motors
            // that are not ready, which keeps the worker's polling short. Absent motors are reset.
            // Any failed read makes the result false, but the loop goes on.
            bool result = true;
            for (byte i = 0; i < SMI_MOTOR_COUNT; i++)
            {
                if (motorData[i].MotorPresent)
                {
                    if (!testRequestModulVersion || !motorData[i].MotorReady)
                    {
                        if (!readMotorStatus(i))
                        {
                            result = false;
                        }
                    }
                }
                else
                {
                    motorData[i].resetMotor();
                }
            }
            return result;
        }

        private bool readMotorStatus(byte motorIndex)
        {
            // Sends 0xA1 with the index and parses a 14-byte answer: status in byte 4, position in
            // bytes 5–6 low byte first, tilt in byte 7 and the cycle counter in bytes 8–11.
            // LastStatusQuery is stamped before the exchange, so it also records failed attempts.
            // Every failure resets the motor's derived values.
            Monitor.Enter(devCon);
            byte[] read;
            SmiMotorData motorState = motorData[motorIndex];
            motorState.LastStatusQuery = DateTime.Now.Ticks;
            try
            {
                if (sendToGateway(0xA1, motorIndex))
                {
                    read = new byte[14];
                    if (devCon.ReadBytes(read, 0, read.Length, 1000))
                    {
                        if (read.CheckCrc16SMI()
                            && read[0] == gatewayAddress
                            && read[1] == (read.Length - 2)
                            && read[2] == 0xA1
                            && read[3] == motorIndex)
                        {
                            motorState.MotorStatus = read[4];
                            if (motorState.Status == SmiMotorStatus.SmiAnswerInvalid)
                            {
                                // An invalid status byte clears allMotorsOk so the worker keeps
                                // polling.
                                allMotorsOk = false;
                            }
                            motorState.MotorPos = Bits.GetUshortLsbFirst(read, 5);
                            motorState.Tilt = read[7];
                            motorState.Zyklus = Bits.GetUintLsbFirst(read, 8);

                            if (Trace)
                            {
                                LogMfc.Debug(traceHeaderGateway + "MotorStatus " + motorIndex.ToString() + " " + motorState.ToString());
                            }

                            return true;
                        }
                        else
                        {
                            motorState.resetMotor();
                            LogMfc.TraceBytes(read, 0, read.Length, traceHeaderGatewayShort + " invalid MotorStatus Answer");
                        }
                    }
                    else
                    {
                        motorState.resetMotor();
                        LogMfc.Debug(traceHeaderGatewayShort + " SmiGetMotorStatus: ReadBytes failed");
                    }
                }
                else
                {
                    motorState.resetMotor();
                    LogMfc.Debug(traceHeaderGatewayShort + " SmiStatusCommand failed");
                }
            }
            catch (Exception exc)
            {
                motorState.resetMotor();
                LogMfc.DebugExc(traceHeaderGatewayShort + " Exception reading motor status " + motorIndex.ToString(), exc);
            }
            finally
            {
                Monitor.Exit(devCon);
            }
            if (Trace)
            {
                LogMfc.Debug(traceHeaderGatewayShort + " Reading motor status " + motorIndex.ToString());
            }

            return false;
        }

        private bool queryMotorSerialNumbers()
        {
            // Queries every slot; absent ones succeed trivially, and one failure makes the result
            // false.
            bool result = true;
            for (int i = 0; i < SMI_MOTOR_COUNT; i++)
            {
                if (!queryMotorSerialNumbers((byte)i))
                {
                    result = false;
                }
            }
            return result;
        }

        private bool queryMotorSerialNumbers(byte motorIndex)
        {
            // Absent motors get serial 0 and ManuId 255, the values GetStatus treats as unknown.
            // For a present motor, 0x22 returns the serial in bytes 4–7, and a zero serial counts
            // as failure. Only then is 0x2C asked and both stored positions read back. Any failure
            // clears allMotorsOk.
            Monitor.Enter(devCon);
            try
            {
                byte[] read;
                SmiMotorData motorState = motorData[motorIndex];
                byte[] read1;
                bool allOk = false;

                if (!motorState.MotorPresent)
                {
                    motorState.SerialNumber = 0;
                    motorState.ManuId = SMI_STEPS_MAX;
                    return true;
                }

                if (sendToGateway(0x22, motorIndex))
                {
                    read1 = new byte[10];
                    if (devCon.ReadBytes(read1, 0, read1.Length, 1000))
                    {
                        if (read1.CheckCrc16SMI()
                            && read1[0] == gatewayAddress
                            && read1[1] == (read1.Length - 2)
                            && read1[2] == 0x22
                            && read1[3] == motorIndex)
                        {
                            motorState.SerialNumber = Bits.GetUintLsbFirst(read1, 4);
                            allOk = motorState.SerialNumber != 0;
                        }
                        else
                        {
                            LogMfc.TraceBytes(read1, 0, read1.Length, traceHeaderGatewayShort + " received SmiQueryMotorSerialNumbers");
                        }
                    }
                    else
                    {
                        LogMfc.Debug(traceHeaderGatewayShort + " SmiQueryMotorSerialNumbers: ReadBytes failed");
                    }
                }
                else
                {
                    LogMfc.Debug(traceHeaderGatewayShort + " GetMotorSerialNumber " + motorIndex.ToString() + " failed");
                }
                if (allOk)
                {
                    if (sendToGateway(0x2C, motorIndex))
                    {
                        read = new byte[7];
                        if (devCon.ReadBytes(read, 0, read.Length, 1000))
                        {
                            if (read.CheckCrc16SMI()
                                && read[0] == gatewayAddress
                                && read[1] == (read.Length - 2)
                                && read[2] == 0x2C
                                && read[3] == motorIndex)
                            {
                                if (Trace)
                                {
                                    LogMfc.Debug(
                                        traceHeaderGateway + " GetMotorSpeed " + 
                                        read[4].ToString("X") + 
                                        " Motornr. " + motorIndex.ToString() +
                                        " MotorSpeed=0x" + motorState.ManuId.ToString("X")

                                        );
                                }
                                // 0 is not accepted, so the previous ManuId stays, which is 255
                                // for a freshly cleared motor.
                                if (read[4] > 0)
                                {
                                    motorState.ManuId = read[4];
                                }
                            }
                            else
                            {
                                LogMfc.TraceBytes(read, 0, read.Length, traceHeaderGatewayShort + " SmiGetMotorSpeed Error");
                            }
                        }
                        else
                        {
                            LogMfc.Debug(traceHeaderGatewayShort + " SmiGetMotorSpeed: ReadBytes failed");
                        }
                    }
                    else
                    {
                        LogMfc.Debug(traceHeaderGatewayShort + " GetMotorSpeed " + motorIndex.ToString() + " failed");
                    }

                    if (Trace)
                    {
                        LogMfc.Debug(
                            traceHeaderGateway + " GetMotorSerialNumber " + motorIndex.ToString() + 
                            " SerNr=0x" + motorState.SerialNumber.ToString("X") +
                            " Speed=0x" + motorState.ManuId.ToString("X")

                            );
                    }
                    // A failed read stores null, while Position1 and Position2 keep their previous
                    // percentages.
                    motorState.MotorPos1 = getPagedPos(motorIndex, 0x28);
                    motorState.MotorPos2 = getPagedPos(motorIndex, 0x2A);
                }

                if (!allOk)
                {
                    allMotorsOk = false;
                }
                return allOk;
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(traceHeaderGatewayShort + " Exception reading motor serialnumber " + motorIndex.ToString(), exc);
            }
            finally
            {
                Monitor.Exit(devCon);
            }

            return false;
        }

        private UInt16? runPagedPosMotor(byte page, byte maddress, byte pagl, byte pagh)
        {
            // Writes the value without reading an answer, then queries the same command for that
            // motor and returns what comes back, or null. devCon is held across both, and
            // getPagedPos relies on that lock.
            Monitor.Enter(devCon);
            try
            {
                if (sendToGateway(page, maddress, pagl, pagh))
                {
                    return getPagedPos(maddress, page);
                }
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(traceHeaderGatewayShort + " Exception runPagedPosMotor", exc);
            }
            finally
            {
                Monitor.Exit(devCon);
            }

            return null;
        }

        private UInt16? getPagedPos(byte motorAddress, byte pageType)
        {
            // Reads an 8-byte answer with the 16-bit value in bytes 4–5, low byte first. A
            // mismatched answer whose byte 3 is the index with the top four bits set, such as 0xF3
            // for motor 3, is not traced. Every failure returns null, and callers must hold
            // devCon.
            if (sendToGateway(pageType, motorAddress))
            {
                byte[] read1 = new byte[8];
                if (devCon.ReadBytes(read1, 0, read1.Length, 1000))
                {
                    if (read1.CheckCrc16SMI()
                        && read1[0] == gatewayAddress
                        && read1[1] == (read1.Length - 2)
                        && read1[2] == pageType
                        && read1[3] == motorAddress)
                    {
                        return Bits.GetUshortLsbFirst(read1, 4);
                    }
                    else if (read1[3] != (motorAddress | 0xf0))
                    {
                        LogMfc.TraceBytes(read1, 0, read1.Length, traceHeaderGatewayShort + " SmiMoveToPageXCommand invalid answer");
                    }
                }
                else
                {
                    LogMfc.Debug(traceHeaderGatewayShort + " SmiMoveToPageXCommand ReadBytes failed");
                }
            }
            return null;
        }

        private void runningSMI()
        {
            // Entry point handed to Task.Run by Action.
            this.runningSmiActions();
        }

        /// <summary>
        /// Per-motor status filled from gateway answers. The setters of the raw values MotorPos,
        /// Tilt, MotorPos1 and MotorPos2 derive the matching percentages, which have no public
        /// setters.
        /// </summary>
        public class SmiMotorData
        {
            #region motor fields

            // internal fields
            private bool motorPresent;
            private bool motorReady;
            private uint serialNumber;
            private byte motorStatus;
            private SmiMotorStatus status;
            private ushort motorPos;
            private double position;
            private byte tilt;
            private double rotation;
            private UInt16? motorPos1;
            private double position1;
            private UInt16? motorPos2;
            private double position2;
            private uint zyklus;
            private byte manuId;
            private bool wasMoved;
            private long lastStatusQuery;

            #endregion
            #region construction 

            public SmiMotorData()
            {
                // Status stays Missing until a status byte arrives.
                this.setStatus(SmiMotorStatus.Missing);
            }

            #endregion
            #region properties

            public bool MotorPresent
            {
                get { return motorPresent; }
                // Clearing presence forces status Missing; setting it true leaves the status for
                // the next status byte.
                set { motorPresent = value;
                    if (!motorPresent)
                        setStatus(SmiMotorStatus.Missing);
                }
            }
            public bool MotorReady
            {
                get { return motorReady; }
                set { motorReady = value; }
            }
            public UInt32 SerialNumber
            {
                get { return serialNumber; }
                set { serialNumber = value; }
            }
            public byte MotorStatus
            {
                get { return motorStatus; }
                set
                {
                    // High nibble 1 gives OhneWendeInfo and 15 gives SmiAnswerInvalid. Otherwise
                    // bit 3 must be set and the low three bits pick one of eight states; with bit
                    // 3 clear the status is MotorFehler. So 0x0A gives AufStop, 0x1A OhneWendeInfo
                    // and 0x02 MotorFehler.
                    motorStatus = value;
                    int lsn = motorStatus >> 4;
                    if (lsn == 1)
                    {
                        setStatus(SmiMotorStatus.OhneWendeInfo);
                        return;
                    }
                    if (lsn == 15) // für Bit0..4
                    {
                        // SMI-Protokoll is fehlerhaft -> neu messen wollen
                        setStatus(SmiMotorStatus.SmiAnswerInvalid);
                        return;
                    }
                    if (Bits.IsBitSet(MotorStatus, 3))
                    {
                        switch (MotorStatus & 0x07)
                        {
                            case 0x00: setStatus(SmiMotorStatus.AufAbStop); return;
                            case 0x01: setStatus(SmiMotorStatus.AbStop); return;
                            case 0x02: setStatus(SmiMotorStatus.AufStop); return;
                            case 0x03: setStatus(SmiMotorStatus.AlleStop); return;
                            case 0x04: setStatus(SmiMotorStatus.AufAb); return;
                            case 0x05: setStatus(SmiMotorStatus.AlleAb); return;
                            case 0x06: setStatus(SmiMotorStatus.AlleAuf); return;
                            case 0x07: setStatus(SmiMotorStatus.Undefiniert); return;
                            default: return;
                        }
                    }
                    else
                    {
                        setStatus(SmiMotorStatus.MotorFehler);
                    }
                }
            }
            /// <summary>
            /// Changes only through the status byte, presence and resets.
            /// </summary>
            public SmiMotorStatus Status
            {
                get { return status; }
            }
            private void setStatus(SmiMotorStatus value)
            {
                this.status = value;
            }

            public UInt16 MotorPos
            {
                get { return motorPos; }
                set
                {
                    // Position follows as a percentage rounded to two decimals.
                    motorPos = value;
                    setPosition(GetPercentPosition(motorPos));
                }
            }

            public double Position
            {
                get { return position; }
            }

            private void setPosition(double value)
            {
                this.position = value;
            }

            public byte Tilt
            {
                get { return tilt; }
                set
                {
                    // Rotation follows as a percentage through GetRotFromTilt.
                    tilt = value;
                    setRotation(GetRotFromTilt(Tilt));
                }
            }

            public double Rotation
            {
                get { return rotation; }
            }

            private void setRotation(double value)
            {
                this.rotation = value;
            }

            public UInt16? MotorPos1
            {
                get { return motorPos1; }
                set
                {
                    // Setting null keeps Position1 at its last value.
                    motorPos1 = value;
                    if (value != null)
                    {
                        setPosition1(GetPercentPosition((UInt16)(motorPos1)));
                    }
                }
            }

            public double Position1
            {
                get { return position1; }
            }

            private void setPosition1(double value)
            {
                this.position1 = value;
            }

            public UInt16? MotorPos2
            {
                get { return motorPos2; }
                set
                {
                    // Setting null keeps Position2 at its last value.
                    motorPos2 = value;
                    if (value != null)
                    {
                        setPosition2(GetPercentPosition((UInt16)(motorPos2)));
                    }
                }
            }

            public double Position2
            {
                get { return position2; }
            }

            private void setPosition2(double value)
            {
                this.position2 = value;
            }

            /// <summary>
            /// Filled from status answer bytes 8–11 and reset to 0 by resetMotor.
            /// </summary>
            public UInt32 Zyklus
            {
                get { return zyklus; }
                set { zyklus = value; }
            }
            /// <summary>
            /// 255 marks an unknown motor; otherwise it holds the non-zero byte from command 0x2C,
            /// which is also sent back in address-change frames.
            /// </summary>
            public byte ManuId
            {
                get { return manuId; }
                set { manuId = value; }
            }
            /// <summary>
            /// Set by setMotorInitial on a motor displaced from its slot, so that applySettings
            /// readdresses it.
            /// </summary>
            public bool WasMoved
            {
                get { return wasMoved; }
                set { wasMoved = value; }
            }
            /// <summary>
            /// Ticks of the last status read attempt; 0 after clear or applySettings.
            /// </summary>
            public long LastStatusQuery
            {
                get { return lastStatusQuery; }
                set { lastStatusQuery = value; }
            }

            #endregion

            #region methods

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                // Absent motors print only "false".
                sb.Append(this.MotorPresent ? "true" : "false");
                if (this.MotorPresent)
                {
                    sb.Append(this.MotorReady ? " ready" : " busy" );
                    sb.Append(" serialnr 0x");
                    sb.Append(SerialNumber.ToString("x"));
                    sb.Append(" status ");
                    sb.Append(this.Status);
                    sb.Append(" position ");
                    sb.Append(this.Position);
                    sb.Append("%: 0x");
                    sb.Append(this.MotorPos);
                    sb.Append("; Rotation ");
                    sb.Append(this.Rotation);
                    sb.Append("%: 0x");
                    sb.Append(this.Tilt);
                    sb.Append("; Zyklus ");
                    sb.Append(Zyklus);
                    sb.Append(" firmware 0x");
                    sb.Append(ManuId.ToString("x"));
                }
                return sb.ToString();
            }
            internal void resetMotor()
            {
                // Clears the derived values and cycle count but keeps presence, serial number and
                // the raw position and tilt bytes.
                setStatus(SmiMotorStatus.Missing);
                setPosition(0);
                setRotation(0);
                Zyklus = 0;
            }

            #endregion

            internal void clear()
            {
                // Full reset to the absent state, including ManuId 255 and null stored positions;
                // Position1 and Position2 keep their percentages.
                MotorPresent = false;
                MotorReady = false;
                SerialNumber = 0;
                ManuId = SMI_STEPS_MAX;
                MotorPos1 = null;
                MotorPos2 = null;
                LastStatusQuery = 0;
                resetMotor();
            }
        }
        // gemessene Version des Sniffers/Gateway
        public class SmiVersionInfo
        {
            /// <summary>
            /// Ok is true only after a valid version answer, whose bytes 3..6 fill the other
            /// fields.
            /// </summary>
            private bool ok;
            private char hard;
            private byte haupt;
            private byte neben;
            private char rev;

            public SmiVersionInfo()
            {
            }
            public bool Ok
            {
                get { return ok; }
                set { ok = value; }
            }
            public char Hard
            {
                get { return hard; }
                set { hard = value; }
            }
            public byte Haupt
            {
                get { return haupt; }
                set { haupt = value; }
            }
            public byte Neben
            {
                get { return neben; }
                set { neben = value; }
            }
            public char Rev
            {
                get { return rev; }
                set { rev = value; }
            }
            public override string ToString()
            {
                // Returns "??" while Ok is false.
                if (Ok)
                    return "hard " + Hard.ToString() + "," + Haupt.ToString() + "," + Neben.ToString() + " " + Rev.ToString();
                return "??";
            }
        }
        
        /// <summary>
        /// Values 0..10 index enumToAnswerTable, and Count equals its length. NULL marks no action
        /// in the worker, and 98 and 99 have no table entry.
        /// </summary>
        public enum SmiMotorActions
        {
            /// <summary>
            /// interne action, löst zurücksetzen der Action aus
            /// </summary>
            Stop = 0,
            MoveUp = 1,
            MoveDown = 2,
            StepUp = 3,
            StepDown = 4,
            Rotation = 5,
            Position = 6,
            ToPos1 = 7,
            ToPos2 = 8,
            SetPos1 = 9,
            SetPos2 = 10,

            Count = 11,
            /// <summary>
            /// besonderer Zustand (Keine Aktion) zur Abgrenzung innerhalb des Systemcodes
            /// </summary>
            NULL = 255,
            AutoAddressMotors = 99,
            AddressMotor = 98,
        }
        /// <summary>
        /// Negative values are missing or error states set by the class, and 0..7 come from
        /// decoding the status byte. SMI_STATUS_MIN and SMI_STATUS_MAX span this range.
        /// </summary>
        public enum SmiMotorStatus
        {
            /// <summary>
            /// Motor wird nicht unterstützt
            /// </summary>
            Missing = -1,
            SmiAnswerInvalid = -3,
            Undefiniert = -4,
            MotorFehler = -5,
            OhneWendeInfo = 0,
            AufAbStop = 1,
            AbStop = 2,
            AufStop = 3,
            AlleStop = 4,
            AufAb = 5,
            AlleAb = 6,
            AlleAuf = 7
        }

        /// <summary>
        /// Rückmeldung der aktuellen Motorpositionen eines Gateways
        /// </summary>
        /// <param name="modulAddress"></param>
        /// <param name="_motorData"></param>
        public delegate void SmiStatusCallback(byte modulAddress, SmiMotorData[] _motorData);
    }
}
