/*
 * Forwards LED state changes to local processes over a named pipe. Initialize starts the
 * PipeServer singleton and subscribes to LED.CurrentStateChanged. Each event's sender, a boxed
 * byte, is then written to every connected client. PipeServer runs one background thread that
 * keeps accepting connections and adds each one to a shared client list. The sending path and the
 * accepting path both lock that list. Remove unsubscribes and then stops the server, which blocks
 * until the accept thread has left its loop.
 */
namespace Lorralor.Assemble.MicroStorageService
{
    using System;
    using System.Threading;
    using System.Collections.Generic;
    using System.IO.Pipes;
    using Lorralor.Assemble.Model.Compatibility;
    using Lorralor.Core.Logging;

    // This is a stateless class
    public static class LEDNotifyIcon
    {
        /// <summary>
        /// Start always returns true in the code shown, so the subscription is always made. Calling
        /// Initialize twice would start a second accept thread and attach the handler a second
        /// time.
        /// </summary>
        public static void Initialize(string strText)
        {
            if (PipeServer.GetInstance().Start())
            {
                LED.CurrentStateChanged += new Lorralor.Assemble.Model.Common.RssEventHandler(LED_CurrentStateChanged);
                LED.OnStateChanged();
            }
        }

        /// <summary>
        /// Unsubscribing first stops new sends before the pipe is shut down. Stop then blocks until
        /// the accept loop signals that it has finished.
        /// </summary>
        public static void Remove()
        {
            // A fresh delegate still removes the earlier subscription, because delegate removal
            // compares target and method rather than the delegate instance.
            LED.CurrentStateChanged -= new Lorralor.Assemble.Model.Common.RssEventHandler(LED_CurrentStateChanged);
            PipeServer.GetInstance().Stop();
        }

        private static void LED_CurrentStateChanged(object sender)
        {
            try
            {
                // The sender must be a boxed byte, or the cast throws. That exception, like a
                // failed write, is logged here instead of reaching the code that raised the event.
                PipeServer.GetInstance().SendToClients((byte)sender);
            }
            catch (Exception e)
            {
                Log.Error("LED_CurrentStateChanged", e);
            }
        }
    }

    /// <summary>
    /// LEDNotifyIcon reaches this class only through GetInstance, so Start, SendToClients and Stop
    /// all act on the same thread and client list.
    /// </summary>
    public class PipeServer
    {
        private static object _syncLock = new object();
        private static PipeServer _instance;

        public string PipeName { get; private set; }

        private bool running;
        private Thread runningThread;
        /// <summary>
        /// Maximum number of server instances for the pipe name. Each connected stream kept in
        /// _clients holds one of them.
        /// </summary>
        private const int _clientLimit = 5;
        /// <summary>
        /// Input and output buffer sizes in bytes passed to each new pipe stream.
        /// </summary>
        private const int _inSize = 100;
        private const int _outSize = 100;
        private const int _errorLimit = 20;

        /// <summary>
        /// Double-checked locking. The outer check skips the lock once the instance exists, and the
        /// inner check keeps two first callers racing each other from creating two servers.
        /// </summary>
        public static PipeServer GetInstance()
        {
            if (_instance == null)
            {
                lock (_syncLock)
                {
                    if (_instance == null)
                        _instance = new PipeServer();
                }
            }

            return _instance;
        }

        /// <summary>
        /// Auto-reset event that the accept thread sets when it leaves its loop. Stop waits on it,
        /// so Stop must only be called after Start.
        /// </summary>
        private EventWaitHandle terminateHandle = new EventWaitHandle(false, EventResetMode.AutoReset);

        /// <summary>
        /// Each pass blocks inside ProcessNextClient until a client connects or a failure has been
        /// waited out, so running is only checked again between connections.
        /// </summary>
        private void ServerLoop()
        {
            while (running)
            {
                ProcessNextClient();
            }

            if (terminateHandle != null && terminateHandle.SafeWaitHandle != null)
                terminateHandle.Set();
        }

        private List<NamedPipeServerStream> _clients = new List<NamedPipeServerStream>();

        public PipeServer()
        {

        }

        public bool Start()
        {
            // Stop connects using the literal name, so the two must stay equal.
            PipeName = "MicroStoragePipe";

            running = true;

            runningThread = new Thread(new ThreadStart(ServerLoop));
            runningThread.Start();
            Log.Info("MicroStoragePipe started!");

            return true;
        }

        public void Stop()
        {
            running = false;

            // WaitForConnection on the accept thread does not return by itself, so a throwaway
            // client connects to wake it. The loop then sees running is false and sets
            // terminateHandle, which lets WaitOne below return. Connect is given no timeout.
            try
            {
                NamedPipeClientStream client = new NamedPipeClientStream(".", "MicroStoragePipe", PipeDirection.InOut, PipeOptions.Asynchronous);
                client.Connect();
            }
            catch (Exception)
            {

            }

            if (terminateHandle != null && terminateHandle.SafeWaitHandle != null)
                terminateHandle.WaitOne();

            // Abort runs only after the loop has signalled, so the thread is already at or past
            // its final Set call.
            runningThread.Abort();

            Log.Info("MicroStoragePipe stopped!");
        }

        /// <summary>
        /// Sent to each newly connected client. SendToClient writes nothing for 0, so a new client
        /// receives a byte only when this value is nonzero.
        /// </summary>
        private static byte lastState = 0;

        public void SendToClients(byte data)
        {
            MonitorExt.Enter(_clients);
            try
            {
                // A copy is iterated because SendToClient removes any client whose write failed,
                // and changing the list while looping over it would disturb the loop.
                NamedPipeServerStream[] clients = _clients.ToArray();
                for (int i = 0; i < clients.Length; i++)
                {
                    var client = clients[i];

                    SendToClient(data, client);
                }
            }
            finally
            {
                Monitor.Exit(_clients);
            }
        }

        /// <summary>
        /// Writes one byte and flushes it, and never writes a zero byte. A failed write is treated
        /// as a lost client: the stream is closed, disposed and dropped from _clients, so later
        /// sends skip it.
        /// </summary>
        private void SendToClient(byte data, NamedPipeServerStream client)
        {
            MonitorExt.Enter(_clients);
            try
            {
                if (client != null && client.IsConnected && data != 0)
                {
                    client.WriteByte(data);
                    client.Flush();
                }
            }
            catch (Exception ex)
            {
                Log.Info("MicroStoragePipe Error write to client: " + ex.Message);

                client.Close();
                client.Dispose();
                _clients.Remove(client);
                client = null;
            }
            finally
            {
                Monitor.Exit(_clients);
            }
        }

        /// <summary>
        /// A new server stream is created for every connection. Once five are open, the constructor
        /// throws and the catch waits 10 seconds. The loop then keeps retrying every 10 seconds
        /// until a stream is removed after a failed write.
        /// </summary>
        private void ProcessNextClient()
        {
            try
            {

                Log.Info("MicroStoragePipe wait for next client! Count: " + _clients.Count.ToString());
                NamedPipeServerStream pipeServer = new NamedPipeServerStream(PipeName, PipeDirection.InOut, _clientLimit,
                    PipeTransmissionMode.Byte, PipeOptions.Asynchronous, _inSize, _outSize);

                pipeServer.WaitForConnection(); // Wait for a client to connect
                Log.Info("MicroStoragePipe Client connected!");

                // The client is added and sent the current state under one lock. This stops a
                // concurrent SendToClients from sending this client a newer byte ahead of
                // lastState.
                MonitorExt.Enter(_clients);
                try
                {
                    _clients.Add(pipeServer);
                    SendToClient(lastState, pipeServer);
                }
                finally
                {
                    Monitor.Exit(_clients);
                }
            }
            catch (Exception)
            {
                Thread.Sleep(10 * 1000);
            }
        }
    }
}
