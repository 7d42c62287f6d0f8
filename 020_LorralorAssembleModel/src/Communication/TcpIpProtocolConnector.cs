/*
 * Wraps a TcpClient to one host and port as a byte-level connector. Connect and Disconnect open
 * and close the socket under a shared monitor, while the read, write and sync-wait methods work on
 * the current client's NetworkStream. A connect attempt waits at most one second. A failed
 * attempt, a read that finds the stream closed, or an unexpected exception increments _errors and
 * drops the client through InternDisconnect; a successful connect resets the count. WriteTimed,
 * Wait4Sync and Wait4Any reconnect by themselves when the socket is not open. Most methods report
 * failure as false, null or 0, while ReadByte and EndRead let exceptions through.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Communication.Interfaces;
using Lorralor.Assemble.Model.Compatibility;

namespace Lorralor.Assemble.Model.Communication
{
   //###################################################################################################################
   /// <summary>
   /// TCP/IP connector, for virtual controller and local OPC Server
   /// </summary>
   public class TcpIpProtocolConnector : IProtocolConnector, IPackageReader
   {
      //================================================================================================================
      bool trace = false;
      public bool Trace { get { return trace; } set { trace = value; } }
      //================================================================================================================
      CommunicationInterface info;
      public CommunicationInterface ConnectInfo { get { return info; } set { info = value; } }
      //================================================================================================================
      string hostname;
      //----------------------------------------------------------------------------------------------------------------
      public string Hostname { get { return hostname; } }
      private void SetHostname(string hostname) { this.hostname = hostname; }
      //================================================================================================================
      int port;
      //----------------------------------------------------------------------------------------------------------------
      public int Port { get { return port; } }
      private void SetPort(int port) { this.port = port; }
      //================================================================================================================
      protected int _errors;
      //================================================================================================================
      /// <summary>
      /// TCP/IP connector, for virtual controller and local OPC Server
      /// </summary>
      /// <param name="hostname">IP address or name like '127.0.0.1' or 'localhost'</param>
      /// <param name="port">port number</param>
      public TcpIpProtocolConnector(string hostname, int port)
      {
         // Only stores the endpoint; no socket exists until Connect, a write or a sync wait calls
         // InternConnect.
         this.SetHostname(hostname);
         this.SetPort(port);
      }
      //----------------------------------------------------------------------------------------------------------------
      public bool IsOpen()
      {
         // Socket.Connected reflects the state as of the last send or receive, so a peer that has
         // gone away may still read as open until an I/O call fails.
         if (client == null || client.Client == null) return false;
         return client.Client.Connected;
      }
      //================================================================================================================
      public ResultInfo Connect()
      {
         // Logs the target and delegates to InternConnect, which first drops any existing client,
         // so calling Connect on an open connector reconnects.
         LogMfc.Debug("Connect] " + Hostname + " : " + Port.ToString());
         return InternConnect();
      }
      //================================================================================================================
      public void Disconnect()
      {
         // Closing comes before the log line; InternDisconnect swallows its own exceptions, so the
         // log entry is always written.
         InternDisconnect();
         LogMfc.Debug("Disconnect] " + Hostname);
      }
      //----------------------------------------------------------------------------------------------------------------
      TcpClient client;
      /// <summary>
      /// Shared lock object for InternConnect and InternDisconnect; the read and write methods in
      /// this class do not enter it.
      /// </summary>
      private TraceLockObject monitor = new TraceLockObject("TcpLock");
      //----------------------------------------------------------------------------------------------------------------
      private void InternDisconnect()
      {
         //--------------------------------------------------------
         MonitorExt.Enter(monitor);
         // The stream is only fetched and closed while the socket still reports Connected, because
         // GetStream throws on an unconnected TcpClient.
         try
         {
            if (client != null)
            {
               if (client.Client != null && client.Client.Connected)
               {
                  NetworkStream s = client.GetStream(); 
                  if (s != null)
                  {
                     s.Close();
                     s.Dispose();
                  }
               }
               client.Close();
               client = null;
               // Each real disconnect costs 250 ms, including the one at the start of every
               // InternConnect when a client already exists.
               Thread.Sleep(250);
            }
         }
         catch (Exception exc)
         {
            // Errors while closing are only logged; the lock is still released in finally and
            // _errors is not incremented here.
            LogMfc.DebugExc("Disconnect] failed #" + _errors.ToString(), exc);
         }
         //--------------------------------------------------------
         finally
         {
            MonitorExt.Exit(monitor);
         }
      }
      //--------------------------------------------------------
      private bool connected = true;
      //--------------------------------------------------------
      private ResultInfo InternConnect()
      {
         // Called before entering the monitor because InternDisconnect enters and exits the same
         // monitor itself.
         this.InternDisconnect();

         MonitorExt.Enter(monitor);
         try
         {
            client = new TcpClient();

            IAsyncResult result = client.BeginConnect(Hostname, Port, null, null);
            WaitHandle wait = result.AsyncWaitHandle;
            try
            {
               // Limits the connect attempt to one second; on timeout the half-open client is
               // closed and CantConnect carries "host : port", e.g. "TcpIp] localhost : 4840".
               if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1.0), false))
               {
                  client.Close();
                  client = null;
                  Thread.Sleep(250);
                  return new ResultInfo(SystemMessageId.CantConnect, new string[] { "TcpIp] " + Hostname + " : " + Port.ToString() }, true);
               }
               //--------------------------------------------------------
               //--------------------------------------------------------
               client.EndConnect(result);
               //--------------------------------------------------------
            }
            finally
            {
               // Releases the wait handle on both the success and the timeout path.
               wait.Close();
            }
            //--------------------------------------------------------
            //--------------------------------------------------------
            if (client.Client.Connected)
            {
               // _errors is reset only here, so it counts consecutive failures since the last
               // successful connect.
               _errors = 0;
               return ResultInfo.OK;
            }
            else
            {
               return new ResultInfo(SystemMessageId.CantConnect, new string[] { "TcpIp] connection failed" }, true);
            }
            //--------------------------------------------------------
         }
         //--------------------------------------------------------
         catch (SocketException se)
         {
            _errors++;
            LogMfc.Debug("Connect] " + Hostname + " failed #" + _errors.ToString() + " : " + se.Message);
            return new ResultInfo(SystemMessageId.CantConnect, new string[] { se.Message }, true);
         }
         catch (Exception exc)
         {
            _errors++;
            LogMfc.DebugExc("Connect] " + Hostname + " failed #" + _errors.ToString(), exc);
            return new ResultInfo(exc, SystemMessageId.CantConnect, new string[] { "TcpIp] connection failed" }, true);
         }
         //--------------------------------------------------------
         finally
         {
            MonitorExt.Exit(monitor);
         }
         //--------------------------------------------------------
      }
      //================================================================================================================
      /// <summary>
      /// Reads one byte, waits only until connection time out
      /// </summary>
      /// <returns>value of byte read</returns>
      public byte ReadByte()
      {
         if (!this.IsOpen())
            throw new TimeoutException("NotConnected]");

         // GetStream is reached only after IsOpen, so a closed connection surfaces as
         // TimeoutException("NotConnected]") rather than from the stream.
         NetworkStream stream = client.GetStream();

         return this.InternalReadByte(stream);
      }
      //----------------------------------------------------------------------------------------------------------------
      private byte InternalReadByte(NetworkStream stream)
      {
         // ReadByte returns -1 when the peer has closed the connection; that case is turned into a
         // disconnect plus TimeoutException, so callers handle it in their TimeoutException
         // branches.
         int B = stream.ReadByte();
         if (B == -1)
         {
            _errors++;
            this.InternDisconnect();
            throw new TimeoutException("TcpIp] no data");
         }
         return (byte)B;
      }
      //================================================================================================================
      /// <summary>
      /// Reads bytes into given array
      /// </summary>
      /// <param name="data">array of bytes to read</param>
      /// <param name="inPos">position to write read data</param>
      /// <param name="byte2Read">number of bytes to read</param>
      /// <param name="timeout">milliseconds</param>
      /// <returns>result: NO EXCEPTION. True on success false otherwise</returns>
      public bool ReadBytes(byte[] data, int inPos, int byte2Read, int timeout)
      {
         try
         {
            if (!this.IsOpen())
               return false;

            // ReceiveTimeout is in milliseconds and applies to every blocking read below; 0 means
            // wait indefinitely.
            client.ReceiveTimeout = timeout;
            NetworkStream stream = client.GetStream();
            int i = 0;
            // Read may return fewer bytes than asked; the loop continues from that count and
            // fetches the rest one byte at a time. Example: byte2Read = 10 and Read returns 4, so
            // data[inPos+4] to data[inPos+9] are filled singly.
            for (i = stream.Read(data, inPos, byte2Read); i < byte2Read; i++)
               data[i + inPos] = this.InternalReadByte(stream);
            return true;
         }
         catch (TimeoutException)
         {
            // Reached when the stream is closed (InternalReadByte has already disconnected). A
            // ReceiveTimeout expiry is raised by NetworkStream as IOException, so it takes the
            // general branch below and also disconnects.
            return false;
         }
         catch (Exception exc)
         {
            _errors++;
            LogMfc.DebugExc("ReadBytes] fail#" + _errors.ToString(), exc);
            this.InternDisconnect();
         }
         return false;
      }
      //================================================================================================================
     
      public IAsyncResult ReadBytesAsync(byte[] data, int inPos, int byte2Read, int timeout, AsyncCallback callback)
      {
         try
         {
            if (!this.IsOpen())
               return null;

            client.ReceiveTimeout = timeout;
            // Returns null when closed or failing; the callback runs when BeginRead completes and
            // must pass its result to EndRead.
            return client.GetStream().BeginRead(data, inPos, byte2Read, callback, null);
         }
         catch (Exception exc)
         {
            _errors++;
            LogMfc.DebugExc("ReadBytes] fail#" + _errors.ToString(), exc);
            this.InternDisconnect();
            
         }
         return null;
      }

      public int EndRead(IAsyncResult result)
      {
         // Uses whatever client is current, so it must be called while the connection that started
         // ReadBytesAsync is still in place.
         return client.GetStream().EndRead(result);
      }
      //================================================================================================================
      /// <summary>
      /// Writes bytes of given array
      /// </summary>
      /// <param name="data">array of bytes to write</param>
      /// <returns>result: NO EXCEPTION. True on success false otherwise</returns>
      public bool WriteBytes(byte[] data)
      {
         // A timeout of 0 sets SendTimeout to 0, which means the write may block indefinitely.
         return WriteTimed(data, data.Length, 0);
      }
      /// <summary>
      /// Writes bytes of given array
      /// </summary>
      /// <param name="data">array of bytes to write</param>
      /// <param name="len">length of bytes to write</param>
      /// <returns>result: NO EXCEPTION. True on success false otherwise</returns>
      public bool WriteBytes(byte[] data, int len)
      {
         return WriteTimed(data, len, 0);
      }
      //================================================================================================================
      /// <returns>true on success or false otherwise</returns>
      public bool WriteTimed(byte[] data, int timeout)
      {
         return WriteTimed(data, data.Length, timeout);
      }
      //================================================================================================================
      private bool WriteTimed(byte[] data, int nLen, int timeout)
      {
         try
         {
            // A closed connector reconnects here; the write is abandoned only when the connect
            // result reports MustStop.
            if (!this.IsOpen())
               if (InternConnect().MustStop)
                  return false;

            client.SendTimeout = timeout;
            // Writes nLen bytes starting at offset 0, so nLen must not exceed data.Length.
            client.GetStream().Write(data, 0, nLen);
            return true;
         }
         catch (Exception exc)
         {
            _errors++;
            LogMfc.DebugExc("TcpIpConnector.Write] failed #" + _errors.ToString(), exc);
            this.InternDisconnect();
         }
         return false;
      }
      //================================================================================================================
      private static bool MatchSync(byte[] src, byte[] pattern)
      {
         // Returns true when any byte differs, meaning "not yet synchronised". Example: src {1,2},
         // pattern {1,3} differ at index 1, so it returns true. An empty src returns false at
         // once.
         for (int i = 0; i < src.Length; i++)
            if (src[i] != pattern[i])
               return true;
         return false;
      }
      //----------------------------------------------------------------------------------------------------------------
      public bool Wait4Sync(byte[] prefix, int timeout)
      {
         // b is a sliding window the size of prefix. With an empty prefix no byte is read and the
         // method returns true immediately.
         byte[] b = new byte[prefix.Length];
         int x = 0;
         if (!this.IsOpen())
            if (InternConnect().MustStop)
            {
               Thread.Sleep(timeout);
               return false;
            }
         client.ReceiveTimeout = timeout;

         try
         {
            // Fills the window first; after this loop x equals prefix.Length and serves as the
            // window size below.
            for (; x < b.Length; x++)
               b[x] = this.ReadByte();

            while (MatchSync(b, prefix))
            {
               // Drops the oldest position and reads the next byte into the last slot, then
               // compares again, skipping stream bytes until the window equals prefix.
               ArrayExt.ShiftLeft(b, x);
               b[x - 1] = this.ReadByte();
            }
            
            connected = true;
            return true;
         }
         catch (TimeoutException)
         {
            // Timeout or a closed stream leaves the connection in place; the method then sleeps
            // for the full timeout before returning false.
            connected = false;
            Thread.Sleep(timeout);
            return false;
         }
         catch (Exception exc)
         {
            connected = true;
            _errors++;
            LogMfc.DebugExc("TcpIpConnector.Wait4Sync] failed #" + _errors.ToString(), exc);
            this.InternDisconnect();
         }
         Thread.Sleep(timeout);
         return false;
      }
      //================================================================================================================
      /// <summary>
      /// Wait for any of given sync symbols
      /// </summary>
      /// <returns>read symbol</returns>
      public byte Wait4Any(byte[] sync, int timeout)
      {
         // Returns 0 on every failure path, so a sync set containing 0 cannot be told apart from a
         // failure.
         if (!this.IsOpen())
            if (InternConnect().MustStop)
            {
               Thread.Sleep(timeout);
               return 0;
            }

         client.ReceiveTimeout = timeout;
         try
         {
            // Bytes not in sync are discarded. With an empty sync array the loop only ends by
            // exception, typically a timeout or closed stream.
            while (true)
            {
               byte b = this.ReadByte();
               for (int i = 0; i < sync.Length; i++)
                  if (sync[i] == b)
                  {
                     connected = true;
                     return b;
                  }
            }
         }
         catch (TimeoutException)
         {
            connected = false;
            Thread.Sleep(timeout);
            return 0;
         }
         catch (Exception exc)
         {
            connected = true;
            _errors++;
            LogMfc.DebugExc("TcpIpConnector.Wait4Any] failed #" + _errors.ToString(), exc);
            this.InternDisconnect();
         }
         Thread.Sleep(timeout);
         return 0;
      }
      //================================================================================================================
      /// <summary>
      /// Clears whole buffer before enhancing timeout (for initial handshake)
      /// </summary>
      public bool DiscardBuffer()
      {
         try
         {
            NetworkStream stream = client.GetStream();
            // Drains only bytes already received; data still in transit is not waited for. The
            // client must exist, otherwise the exception path disconnects and returns false.
            while (stream.DataAvailable)
               stream.ReadByte();
            stream.Flush();
            return true;
         }
         catch (Exception exc)
         {
            _errors++;
            LogMfc.DebugExc("DiscardBuffer] failed #" + _errors.ToString(), exc);
            this.InternDisconnect();
         }
         return false;
      }
      //================================================================================================================
   }
   //###################################################################################################################
}
