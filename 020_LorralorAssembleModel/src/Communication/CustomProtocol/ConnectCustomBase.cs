using System;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication.CustomProtocol
{
    /// <summary>
    /// Base for custom-protocol devices; derived classes must assign _connector before Connect or
    /// any read and write is called.
    /// </summary>
    public abstract class ConnectCustomBase
    {
        #region Trace declaration
        private bool _trace = false;
        public bool Trace
        {
            get { return _trace; }
            set { _trace = value; }
        }
        #endregion Trace declaration

        #region Connect Declaration
        protected IProtocolConnector _connector;
        /// <summary>
        /// Call the class instance object at time for connect method
        /// </summary>
        /// <returns></returns>
        public virtual ResultInfo Connect()
        {
            return (_connector.Connect());
        }

        /// <summary>
        /// Call the class instance object at time for Disconnect method
        /// </summary>
        public virtual void Disconnect()
        {
            // Disconnect tolerates a missing connector and swallows any error, so it can be called
            // repeatedly or after a failed connect.
            if (_connector != null)
            {
                try
                {
                    _connector.Disconnect();
                }
                catch { }
            }
        }

        /// <summary>
        /// Call the class instance object at time for IsOpen method
        /// </summary>
        /// <returns>Return the OK/Not OK</returns>
        public bool IsOpen
        {
            get
            {                           
                if(_connector == null)
                    return false;
                return _connector.IsOpen();
            }
        }
        #endregion Connect Declaration

        //------------------------------------------------------------------------------
        #region Write/Read Message Declaration
        protected int WaitForPrefixTimeout = 1000;
        protected int ReadTimeout = 200;
        protected int WaitAfterWriteTimeout = 0;
        protected int WriteTimeout;
        /// <summary>
        /// Write Message using Data Bytes
        /// </summary>
        /// <param name="bytesToSend">Data Bytes pass to the write message</param>
        /// <param name="trace">trace</param>
        /// <returns>Return the value of OK/Not OK</returns>
        public virtual bool WriteMessage(byte[] bytesToSend, bool trace = false)
        {
            // The per-call trace flag is ORed with the instance flag, so either one turns logging
            // on.
            if (this.Trace | trace) LogMfc.Debug("Write:" + ConvertExt.ToDecimalString(bytesToSend, bytesToSend.Length));
            // Pending input is discarded before writing, so a following ReadMessage sees only the
            // reply to this message; a failed discard skips the write entirely.
            if (_connector.DiscardBuffer() && _connector.WriteTimed(bytesToSend, WriteTimeout))
            {
                // Optional pause after a successful write for devices that need time before the
                // reply is read.
                if (WaitAfterWriteTimeout > 0) Thread.Sleep(WaitAfterWriteTimeout);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Read the Message on their length, and store it into the buffer
        /// </summary>
        /// <param name="prefix">Byte array buffer pass the prefix message pass to the buffer</param>
        /// <param name="messageLength">Int type variable pass the lenth of the message</param>
        /// <param name="buff">Byte array buffer pass the message to the buffer</param>
        /// <param name="trace">trace </param>
        /// <returns>Return the value of OK/Not OK</returns>
        public virtual bool ReadMessage(byte[] prefix, int messageLength, byte[] buff, bool trace = false )
        {
            // Waits up to WaitForPrefixTimeout for the prefix bytes; the rest is read only once
            // the prefix is found.
            bool result = _connector.Wait4Sync(prefix, WaitForPrefixTimeout);
            if (result) 
            {
                // The prefix is copied to the start of buff, so buff holds the whole message, e.g.
                // a 2-byte prefix and messageLength 10 reads 8 more bytes into positions 2 to 9;
                // buff must be at least messageLength long.
                prefix.CopyTo(buff, 0);
                int prefixLength = prefix.Length;  // skip the prefix, start reading after it
                result = _connector.ReadBytes(buff, prefixLength, (messageLength - prefixLength), ReadTimeout);
                if (this.Trace | trace) LogMfc.TraceBytes(buff, messageLength,"Reading " + (result?"OK":"NOK"));
            }
            return result;
        }
        #endregion Write/Read Message Declaration

        //------------------------------------------------------------------------------
        #region Run Thread Declaration
        private Thread _listenThread;  // thread to continuously read
        private bool _shutdownListen = false;

        /// <summary>
        /// _shutdownListen is true while Run loops, so this reports true only while the thread is
        /// active and not asked to stop.
        /// </summary>
        public bool IsListening { get { return _shutdownListen && (_listenThread != null); } }

        public ISlaveModeReader SlaveModeReader;
        public void StartListen()
        {
            // Only one listener thread is started; a second call does nothing while _listenThread
            // is set.
            if (_listenThread == null)  // if thread not started
            {
                _listenThread = new Thread(Run);
                _listenThread.Name = "Custom I/o Monitor";
                _listenThread.Start();
            }
        }

        TraceLockObject _listenThreadLock = new TraceLockObject("_listenThreadLock");
        public void StopListen()
        {
            // Clearing the flag ends the Run loop after the current SlaveModeReader call returns.
            _shutdownListen = false;
            // Run holds this lock for its whole life, so getting it means the thread has left; the
            // wait allows two prefix timeouts plus 1.5 s, e.g. 1000 + 1000 + 1500 = 3500 ms by
            // default.
            if (Monitor.TryEnter(_listenThreadLock, (WaitForPrefixTimeout + WaitForPrefixTimeout + 1500)))  // wait until Custom I/o Monitor thread stops, max 1.5s after timeouts expire
            {
                Monitor.Exit(_listenThreadLock);
            }
            else LogMfc.Debug("Could not stop the Custom I/o Monitor thread");
        }

        /// <summary>
        /// wait for message initiated from Custom I/o device
        /// responds immediately to the event
        /// is halted until timeout or EOL, and see what happened.
        /// </summary>
        public virtual void Run()
        {
            // Lock held until the finally block, which lets StopListen detect the thread's end.
            MonitorExt.Enter(_listenThreadLock);
            try
            {
                _shutdownListen = true;
                LogMfc.Debug("Custom I/o monitor thread started");
                while (_shutdownListen)
                {
                    // SlaveModeReader must be set before StartListen; each call handles one
                    // incoming message or timeout.
                    SlaveModeReader.SlaveModeReader();
                }
                LogMfc.Debug("Custom I/o monitor thread finished OK");
            }
            catch (ThreadInterruptedException)
            {
                LogMfc.Debug("Custom I/o monitor thread gracefully interrupted. OK");
            }
            catch (Exception ex) // die, so that OPC Server detects the error quickly
            {
                LogMfc.DebugExc("Custom I/o monitor thread stopped by exception", ex);
            }
            finally
            {
                // Reset in finally so StartListen can start a fresh thread after any kind of exit.
                _listenThread = null;
                _shutdownListen = false;
                MonitorExt.Exit(_listenThreadLock);
            }
        }
        #endregion Run Thread Declaration

        //------------------------------------------------------------------------------
        #region Reader romm
        public bool ReadBytes(byte[] buff, int inPos, int bytes2Read)
        {
            bool result = _connector.ReadBytes(buff, inPos, bytes2Read, ReadTimeout);
            if (result && Trace) // log all bytes
            {
                var hex = new System.Text.StringBuilder();
                // Logs only the bytes just read, starting at inPos.
                for (int bytepos = 0; bytepos < bytes2Read; bytepos++)
                {
                    hex.Append(' ');
                    hex.Append(buff[bytepos + inPos]);
                }
                LogMfc.Debug("reads:" + hex.ToString());
            }
            return result;
        }
        #endregion Reader room
    }
}
