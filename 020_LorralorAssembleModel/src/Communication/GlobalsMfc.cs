/*
 * Holds process-wide static state about the connected controller and what it can do. SetController
 * maps a controller name to a Controller value through Common.GetController and derives every
 * capability flag from it; the private setters in this class are called only from there, and
 * read-only properties expose the results. TLS support is probed lazily by a TLS handshake with a
 * fixed host on port 443, and the result is cached in a nullable flag guarded by its own lock;
 * RecheckTLSCommunication forces a new probe. The class also offers an IPv6 check per host name, a
 * SerialPort close extension, and settable schema, config and reboot flags.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;

using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;

using LANRERO.Infrastructure;


namespace Lorralor.Assemble.Model.Communication
{
    public static class GlobalsMfc
    {
        /// <summary>
        /// Stays false until SetController runs, which sets it only for KW_520_ePLC.
        /// </summary>
        private static bool _hasInterruptSupport;
        private static SchemaMfc schema;

        private static bool keepConfig;
        /// <summary>
        /// Used both as the TCP connect target and as the name the server certificate must match
        /// during the TLS probe.
        /// </summary>
        public const string ZALLAVO_SERVER_HOSTNAME = "monitor-server.example";

        public static MessageConnector MessageConnector = new MessageConnector();

        public static TraceLockObject LockObject = new TraceLockObject(@"GlobalsMfc.LockObject");
        public static bool ControllerHasInterruptSupport
        {
            get
            {
                return _hasInterruptSupport;
            }
        }

        private static void RecheckPlcInterruptSupport(bool b)
        {
            _hasInterruptSupport = b;
        }

        /// <summary>
        /// Null means not probed yet; true or false is the cached probe result.
        /// </summary>
        private static bool? hasTLSCommunication;
        private static TraceLockObject tlsLockObject = new TraceLockObject(@"GlobalsMfc.tlsLockObject");

        public static bool ControllerHasTLSSupport
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once a result is cached.
                // The inner check makes sure only the first of several concurrent callers runs the
                // network probe; the others return its result.
                if (!hasTLSCommunication.HasValue)
                {
                    MonitorExt.Enter(tlsLockObject);
                    try
                    {
                        if (hasTLSCommunication.HasValue)
                        {
                            return hasTLSCommunication.Value;
                        }
                        else
                        {
                            CheckTLSCommunication();
                        }
                    }
                    finally
                    {
                        MonitorExt.Exit(tlsLockObject);
                    }
                }
                // Has a value here because CheckTLSCommunication assigns it on both its success
                // and its failure path.
                return hasTLSCommunication.Value;
            }

        }
        /// <summary>
        /// Overwrites the cached result with a fresh probe. It takes the same lock so it cannot
        /// interleave with the lazy probe in ControllerHasTLSSupport.
        /// </summary>
        public static void RecheckTLSCommunication()
        {
            MonitorExt.Enter(tlsLockObject);
            try
            {
                CheckTLSCommunication();
            }
            finally
            {
                MonitorExt.Exit(tlsLockObject);
            }
        }
        /// <summary>
        /// Callers must hold tlsLockObject. Only a completed handshake yields true; no data is
        /// sent. Any exception from connecting or authenticating gives false, such as a DNS
        /// failure, a refused connection or a certificate that fails the default validation (no
        /// validation callback is passed). Exceptions from creating the TcpClient or from logging
        /// happen outside the try and propagate.
        /// </summary>
        private static void CheckTLSCommunication()
        {
            LogMfc.Debug(@"Rechecking TLS-Communication");
            using (TcpClient client = new TcpClient())
            {
                try
                {
                    client.Connect(ZALLAVO_SERVER_HOSTNAME, 443);
                    // Passing false for leaveInnerStreamOpen means disposing the SslStream also
                    // closes the network stream.
                    using (SslStream s = new SslStream(client.GetStream(), false))
                    {
                        s.AuthenticateAsClient(ZALLAVO_SERVER_HOSTNAME);
                        LogMfc.Debug(@"TLS-Communication worked");
                        hasTLSCommunication = true;
                    }
                }
                catch (Exception ex)
                {
                    hasTLSCommunication = false;
                    LogMfc.Debug(@"TLS-Communication not possible: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns true when DNS yields at least one IPv6 address and a local IPv6 UDP socket can
        /// be created. The socket is never connected, so a true result says nothing about reaching
        /// the host over IPv6. For a host resolving to one IPv4 and one IPv6 address, the IPv4
        /// entry is skipped and socket creation for the IPv6 entry gives true. A resolution failure
        /// is logged and gives false.
        /// </summary>
        public static bool CanUseIPV6(string hostName)
        {
            bool retVal = false;
            try
                {
                    foreach (IPAddress ip in Dns.GetHostAddresses(hostName))
                    {   
                        if (ip.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            try
                            {
                                // Creating the socket throws where the OS has no IPv6 support; the
                                // inner catch logs this per address and the loop goes on. A later
                                // success can still set true, and true is never reset.
                                using (Socket s = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.Udp))
                                {
                                    LogMfc.Debug(@"IPV6 available for " + hostName + @" -> Using IPV6");
                                    retVal = true;
                                    
                                }
                            }
                            catch (Exception ex)
                            {
                            LogMfc.Debug(@"IPV6 not available for " + hostName + @" Exception: " + ex.Message);
                        }
                        }
                        
                    }
                }
                catch (Exception r)
                {
                    LogMfc.Debug(@"Exception whilst resolving " + hostName + @" Exception: " + r.Message);
                }
            return retVal;
        }

        /// <summary>
        /// Plain static storage without locking; it is set and read by callers outside this class.
        /// </summary>
        public static SchemaMfc Schema
        {
            get
            {
                return schema;
            }
            set
            {
                schema = value;
            }
        }
        public static bool KeepConfig
        {
            get
            {
                return keepConfig;
            }
            set
            {
                keepConfig = value;
            }
        }
        /// <summary>
        /// All of these are written only by SetController; until it runs they keep their default
        /// values.
        /// </summary>
        private static Controller controller;
        private static string controllerVersion;
        private static string controllerName;
        private static bool isWindowsController;
        private static bool hasMOD_RTC;
        private static bool canSetTime;
        private static bool connectToArpPlc;
        private static bool isPhoenixController;
        private static bool isOlimexA20Controller;
        private static bool isWagoController;
        public static Controller RunningController
        {
            get
            {
                return controller;
            }
        }
        private static void SetRunningController(Controller ctrl)
        {
            controller = ctrl;
        }
        public static string ControllerVersion
        {
            get
            {
                return controllerVersion;
            }
        }
        private static void SetControllerVersion(string version)
        {
            controllerVersion = version;
        }

        public static string ControllerName
        {
            get
            {
                return controllerName;
            }
        }
        private static void SetControllerName(string version)
        {
            controllerName = version;
        }

        public static bool WindowsController
        {
            get
            {
                return isWindowsController;
            }
        }

        private static void SetWindowsController(bool b)
        {
            isWindowsController = b;
        }

        public static bool HasMOD_RTC
        {
            get
            {
                return hasMOD_RTC;
            }
        }

        private static void SetHasMOD_RTC(bool b)
        {
            hasMOD_RTC = b;
        }

        public static bool CanSetTime
        {
            get
            {
                return canSetTime;
            }
        }

        private static void SetCanSetTime(bool b)
        {
            canSetTime = b;
        }

        public static bool ConnectToArpPlc
        {
            get
            {
                return connectToArpPlc;
            }
        }

        private static void SetConnectToArpPlc(bool b)
        {
            connectToArpPlc = b;
        }

        public static bool PhoenixController
        {
            get
            {
                return isPhoenixController;
            }
        }
        private static void SetPhoenixController(bool b)
        {
            isPhoenixController = b;
        }
        public static bool OlimexA20Controller
        {
            get
            {
                return isOlimexA20Controller;
            }
        }
        private static void SetOlimexA20Controller(bool b)
        {
            isOlimexA20Controller = b;
        }

        public static bool WagoController
        {
            get
            {
                return isWagoController;
            }
        }
        private static void SetWagoController(bool b)
        {
            isWagoController = b;
        }

        /// <summary>
        /// RunningController must be set before the flag lines, because each of them reads
        /// GlobalsMfc.RunningController. Every call recomputes all flags, so switching controllers
        /// clears flags from the previous one. A controller can set several flags: KW_52_RTC sets
        /// both HasMOD_RTC and OlimexA20Controller, and AXCF2152 sets both ConnectToArpPlc and
        /// PhoenixController. No lock is taken here.
        /// </summary>
        public static void SetController(string controllerName, string version)
        {
            SetControllerName(controllerName);
            SetRunningController(LANRERO.Infrastructure.Common.GetController(controllerName));
            // Combines name and version with a space, so name "X" and version "1.2" give "X 1.2".
            SetControllerVersion(controllerName + @" " + version);
            RecheckPlcInterruptSupport(GlobalsMfc.RunningController == Controller.KW_520_ePLC);
            SetHasMOD_RTC(GlobalsMfc.RunningController == Controller.KW_52_RTC || GlobalsMfc.RunningController == Controller.KW_52_RTC_ePLC);
            SetWindowsController(GlobalsMfc.RunningController == Controller.WindowsIoT || GlobalsMfc.RunningController == Controller.Windows || GlobalsMfc.RunningController == Controller.WindowsX64 || GlobalsMfc.RunningController == Controller.WindowsCE);
            SetOlimexA20Controller(GlobalsMfc.RunningController == Controller.A20MICRO || GlobalsMfc.RunningController == Controller.KW_52_RTC_ePLC || GlobalsMfc.RunningController == Controller.KW_52_RTC || GlobalsMfc.RunningController == Controller.Olimex_quadSDRAM);
            SetCanSetTime(GlobalsMfc.RunningController == Controller.KW_874 || GlobalsMfc.RunningController == Controller.VL4 || GlobalsMfc.RunningController == Controller.VL5 || GlobalsMfc.RunningController == Controller.Tinkerboard || GlobalsMfc.RunningController == Controller.Olimex_A64 || GlobalsMfc.RunningController == Controller.Raspberry || GlobalsMfc.RunningController == Controller.A20LIME2 || GlobalsMfc.RunningController == Controller.KW_520_ePLC || GlobalsMfc.RunningController == Controller.A20MICRO || GlobalsMfc.RunningController == Controller.Olimex_quadSDRAM || GlobalsMfc.RunningController == Controller.Olimex);
            SetConnectToArpPlc(GlobalsMfc.RunningController == Controller.AXCF2152 || GlobalsMfc.RunningController == Controller.PhoenixAXCF3152);
            SetPhoenixController(GlobalsMfc.RunningController == Controller.AXCF2152 || GlobalsMfc.RunningController == Controller.PhoenixAXCF3152 || GlobalsMfc.RunningController == Controller.KW_USD || GlobalsMfc.RunningController == Controller.PhoenixMPC100);
            SetWagoController(GlobalsMfc.RunningController == Controller.PFC1 || GlobalsMfc.RunningController == Controller.PFC2);

        }

        /// <summary>
        /// An extension method on SerialPort. PortName is read first so it is available for the log
        /// messages. Closing and disposing sit in separate try blocks, so a failed close still lets
        /// the dispose run. A null port throws at the PortName read, before either try block.
        /// </summary>
        public static void SafeClose(this SerialPort _serialPort, bool dispose = false)
        {
            string port = _serialPort.PortName;
            try
            {
                if (_serialPort.IsOpen == true)
                {
                    _serialPort.Close();
                    // Blocks the calling thread for 5 ms after each successful close, and likewise
                    // after a dispose.
                    Thread.Sleep(5);
                }
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(@"Exception while closing " + port, exc);
            }
            try
            {
                if (dispose == true)
                {
                    _serialPort.Dispose();
                    Thread.Sleep(5);
                }
            }
            catch (Exception exc)
            {
                LogMfc.DebugExc(@"Exception while disposing " + port, exc);
            }

        }

        /// <summary>
        /// Holds the value if the controller has to be rebooted after storing values into the software.
        /// Examples:
        /// Change of the module interface - Modifer Change
        /// Change of network settings 
        /// </summary>
        private static bool m_requiresControllerReboot = false;

        /// <summary>
        /// Holds the value whether it is safe to change controller settings - e.g., stop the controller and reboot again
        /// if the used hardware or controller does not provide this functionality, the stop and restart function shall not be availabe
        /// </summary>
        private static bool m_canStopAndReboot = true;

        /// <summary>
        /// Exposes m_requiresControllerReboot under a different name. It starts as false and is
        /// only changed by callers through this setter.
        /// </summary>
        public static bool RebootController
        {
            get
            {
                return m_requiresControllerReboot;
            }
            set
            {
                m_requiresControllerReboot = value;
            }
        }

        /// <summary>
        /// Starts as true until a caller sets it otherwise; nothing in this class reads it.
        /// </summary>
        public static bool CanStopAndReboot
        {
            get
            {
                return m_canStopAndReboot;
            }
            set
            {
                m_canStopAndReboot = value;
            }
        }
    }


}
