using System;
using System.Collections.Generic;
using System.Threading;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.Model.Communication.EnOcean.common;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.Address;
using Lorralor.Assemble.Model.Communication.EnOcean.Core.EEP;

namespace Lorralor.Assemble.Model.Communication.EnOcean
{
	/// <summary>Threaded support for HW connection to EnOcean antennas.</summary>
	public abstract class ProcessorBase
	{
		#region Member

		/// <summary>
		/// Gets a value indicating whether this instance is listening.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is listening; otherwise, <c>false</c>.
		/// </value>
		public bool IsListening{get{return _listen&&_listenThread!=null;}}

		/// <summary>
		/// Gets EnoceanID of the controller.
		/// </summary>
		/// <value>
		/// The controller identifier.
		/// </value>
		public EnoceanId ControllerID
		{
			get{return _controllerID;}
			protected set{_controllerID=value;}
		}

		/// <summary>
		/// The connector
		/// </summary>
		protected IProtocolConnector _connector;

		/// <summary>
		/// Gets the enocean Connector.
		/// </summary>
		/// <value>
		/// The connector.
		/// </value>
		public IProtocolConnector Connector
		{
			get{return _connector;}
		}

		private Thread _listenThread;
		private bool _listen;

		private EnoceanId _controllerID;

		/// <summary>
		/// The not channel found
		/// </summary>
		protected const byte _noChannelFound=255;
		/// <summary>
		/// The active smack filters
		/// </summary>
		protected uint[] _activeSmackFilters;

		/// <summary>
		/// The port2 teachin
		/// </summary>
		protected EnoceanPortMfc Port2Teachin;
		/// <summary>
		/// The teachin callback
		/// </summary>
		protected RssEventHandler TeachinCallback;
		/// <summary>
		/// The raw packet
		/// </summary>
		protected IRawPacket _rawPacket;
		/// <summary>
		/// List of target enocean ports for communication with controller board.
		/// </summary>
		protected IDictionary<EnoceanIdOrg,EnoceanPortMfc> _receivePortList;

		/// <summary>
		/// The is listen object
		/// </summary>
		private TraceLockObject _IsListenObject=new TraceLockObject("EnOcean_IsListen");
		/// <summary>
		/// The timeout
		/// </summary>
		protected readonly int cTimeout=1000;

		#endregion Member

		//
		//=========================================================================
		//
		#region Operators

		/// <summary>
		/// Initializes a new instance of the <see cref="ProcessorBase"/> class.
		/// </summary>
		/// <param name="connector">The connector.</param>
		/// <param name="rawpacket">The rawpacket.</param>
		public ProcessorBase(IProtocolConnector connector,IRawPacket rawpacket)
		{
			_connector=connector;
			_rawPacket=rawpacket;
		}

		#endregion//Operators
		//
		//=========================================================================
		//
		#region Connection

		/// <summary>
		/// Connects this instance.
		/// </summary>
		/// <returns>Returns true on success.</returns>
		public ResultInfo Connect()
		{
			return _connector.Connect();
		}

		/// <summary>
		/// Disconnects this instance.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				_connector.Disconnect();
			}
			catch (Exception e)
			{
				LogMfc.DebugExc("Processor.disconnect: ",e);
			}
		}

		/// <summary>
		/// Starts the listen thread.
		/// </summary>
		public void StartListen()
		{
			// The flag is set before the thread check. A StartListen arriving while an old thread
			// is still finishing sets it back to true, so that thread keeps running and no second
			// thread is created.
			MonitorExt.Enter(_IsListenObject);
			try
			{
				_listen=true;
				if (_listenThread==null)
				{
					// Only one listen thread can exist, because Run nulls _listenThread only when
					// it exits.
					_listenThread=new Thread(new ThreadStart(Run));
					_listenThread.Name="EnOceanPortThread";
					_listenThread.Start();
				}
			}
			finally
			{
				MonitorExt.Exit(_IsListenObject);
			}
		}

		/// <summary>
		/// Stops the listen.
		/// </summary>
		public void StopListen()
		{
			MonitorExt.Enter(_IsListenObject);
			try
			{
				// Waits at most 100 x 100 ms = 10 s for Run to clear _listenThread, then returns
				// anyway. The lock is held during the wait, so a concurrent StartListen blocks
				// until this returns.
				_listen=false;
				for (int i=100;_listenThread!=null&&i>0;i--)
				{
					Thread.Sleep(100);
				}
			}
			finally
			{
				MonitorExt.Exit(_IsListenObject);
			}
		}

		/// <summary>
		/// Determines whether this instance is open.
		/// </summary>
		/// <returns>
		///   <c>true</c> if this instance is open; otherwise, <c>false</c>.
		/// </returns>
		public bool IsOpen()
		{
			return _connector.IsOpen();
		}

		#endregion//Connection

		#region Receive and write

		/// <summary>
		/// Receives the package.
		/// </summary>
		/// <returns>Returns a EnOcean package.</returns>
		public IBasicPacket ReceivePackage()
		{
			IBasicPacket packet=null;
			// Returns null only when listening has been stopped. Otherwise it keeps retrying until
			// a packet arrives.
			while (_listen&&packet==null)
			{
				try
				{
					packet=ReadSinglePacket();
				}
				catch (Exception e)
				{
					LogMfc.DebugExc("Processor.receivePackage: ",e);
					// The pause keeps a failing connector from turning this loop into a busy spin
					// that floods the log.
					Thread.Sleep(500);
				}
			}
			return packet;
		}

		#endregion Receive and write

		#region Smack
		/// <summary>
		/// Finds the smack ports.
		/// </summary>
		/// <param name="learnList">The learn list.</param>
		/// <returns>System.Int32.</returns>
		protected int CountSmackPorts(List<EnoceanPortMfc> learnList)
		{
			int cnt=0;
			foreach (EnoceanPortMfc port in learnList)
			{
				if (port.SMACK)
					cnt++;
			}
			return cnt;
		}

		/// <summary>
		/// Shows the smack ports.
		/// </summary>
		/// <param name="learnList">The learn list.</param>
		protected void ShowSmackPorts(List<EnoceanPortMfc> learnList)
		{
			foreach (EnoceanPortMfc port in learnList)
			{
				if (port.SMACK)
				{
					int channel=GetChannel4SenderId(port.SenderID);
					// Returns _noChannelFound (255) for a null sender or a sender with no matching
					// filter.
					if (channel==_noChannelFound)
						MsgMfc.SendTraceMessage(port,"Learned sensor '"+port.Name+"' ["+port.SenderID.ToString());
					else
						MsgMfc.SendTraceMessage(port,"Learned sensor '"+port.Name+"' ["+port.SenderID.ToString());
				}
			}
		}

		/// <summary>
		/// Clears the active smack filters.
		/// </summary>
		protected void ClearActiveSmackFilters()
		{
			// Requires _activeSmackFilters to have been created by the derived class. A cleared
			// slot holds 0.
			for (int channel=0;channel<_activeSmackFilters.Length;channel++)
				_activeSmackFilters[channel]=0;
		}

		/// <summary>
		/// Returns the filter channel for a specific SenderId.
		/// </summary>
		/// <param name="senderId">The sender id.</param>
		/// <returns>System.Byte.</returns>
		protected byte GetChannel4SenderId(EnoceanId senderId)
		{
			if (senderId==null)
				return _noChannelFound;
			uint iD=senderId.ToUint();
			// The channel is the index of the first filter slot holding the sender's id. The cast
			// to byte assumes fewer than 255 slots, so an index never collides with
			// _noChannelFound.
			for (int channel=0;channel<_activeSmackFilters.Length;channel++)
				if (_activeSmackFilters[channel]==iD)
					return (byte)channel;
			return _noChannelFound;
		}

		#endregion Smack

		#region Listen to sensor data

		/// <summary>
		/// Listens for packages and hands them to the processing.
		/// </summary>
		public virtual void Run()
		{
			try
			{
				LogMfc.Debug("Enocean listen Thread running...");
				Thread.Sleep(100);
				IBasicPacket packet=null;
				while (_listen)
				{
					packet=ReceivePackage();
                    // ReceivePackage returns null once listening is stopped, so that case is not
                    // dispatched.
                    if (packet != null)
                        ProcessPackage(packet);
				}
				LogMfc.Debug("Enocean Listen Thread done.");
			}
			catch(ThreadInterruptedException)
			{
				LogMfc.Debug("Enocean Listen Thread stopped.");
			}
			catch (Exception e)
			{
				LogMfc.DebugExc("Enocean Thread.run: ",e);
			}
			finally
			{
				// Clearing the thread reference here is what StopListen polls for and what lets
				// StartListen create a new thread. It runs on every exit path, including
				// exceptions.
				_listenThread=null;
			}
		}

		/// <summary>
		/// Wait4s the synchronize.
		/// </summary>
		/// <param name="timeout">The timeout.</param>
		/// <returns>returns true if datapair is received before timeout is reached.</returns>
		public abstract bool Wait4Sync(int timeout);

		/// <summary>
		/// Sends package to processor for handling.
		/// </summary>
		/// <param name="input">The input.</param>
        public abstract void ProcessPackage(Lorralor.Assemble.Model.Communication.EnOcean.common.IBasicPacket input);


		/// <summary>
		/// Reads a single package.
		/// </summary>
		/// <returns>Returns a RawPacket.</returns>
		public abstract Lorralor.Assemble.Model.Communication.EnOcean.common.IBasicPacket ReadSinglePacket();

		#endregion Listen to sensor data

		#region
		/// <summary>
		/// Initializes the sender in port list.
		/// </summary>
		/// <param name="senderId">The sender identifier.</param>
		/// <param name="orgSent">The org sent message type.</param>
		/// <param name="parser">The parser.</param>
		/// <returns><c>true</c> if the sender is in the port list, <c>false</c> otherwise</returns>
		protected bool InitializeSenderInPortlist(EnoceanId senderId,byte orgSent ,out EEPParser parser)
		{
			// The parser is initialized only for a known sender. When it is not found, parser is
			// null and nothing is initialized.
			bool res=SenderInPortlist(senderId,orgSent,out parser);
			if (parser!=null)
				parser.Initialize();
			return res;
		}

		/// <summary>
		/// Returns true if received package is from a sender in the portslist.
		/// </summary>
		/// <param name="senderId">The sender id.</param>
		/// <param name="orgSent">The sent org Type.</param>
		/// <param name="parser">out parser.</param>
		/// <returns><c>true</c> if the sender is in the port list, <c>false</c> otherwise</returns>
		protected bool SenderInPortlist(EnoceanId senderId,byte orgSent, out EEPParser parser)
		{
			EnoceanPortMfc port;
			// Entries are keyed by sender id together with the radio type (org). The same id sent
			// with another org is a different entry.
			EnoceanIdOrg key=new EnoceanIdOrg(senderId,orgSent);
			if (_receivePortList.ContainsKey(key)) 
			{
				port=_receivePortList[key];
				parser=port.EEPParser;
				// A stored entry still counts as a match only if its parser handles the received
				// radio type. Otherwise the method returns false with a null parser.
				if (parser.RadioType==orgSent) 
				{
					//Update Timestamp
					try 
					{
						// The timestamp is written only for schema version 21 or later. It holds
						// the minutes since local midnight in the schema's time zone, so 14:30
						// gives 870.0.
						if (port.FunctionBlock!=null &&
							port.FunctionBlock.Schema!=null &&
							port.FunctionBlock.Schema.VersionNumber>=21) 
						{
							DateTime now=TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow,port.FunctionBlock.Schema.SchemaTimeZone);
							port.Timestamp.Value=now.TimeOfDay.TotalMinutes;
						}
					} 
					catch (Exception e) 
					{
						// A timestamp failure is only logged and never changes the match result.
						LogMfc.DebugExc("Error updating port Timestamp: ",e);
					}
					return true;
				}
			}
			parser=null;
			return false;
		}

		/// <summary>
		/// Removes the sender from the portslist.
		/// </summary>
		/// <param name="senderId">The sender id.</param>
		/// <param name="orgSent">The sent org Type.</param>
		/// <returns><c>true</c> if the sender was removed, <c>false</c> otherwise</returns>
		protected bool RemovedFromPortlist(EnoceanId senderId,byte orgSent)
		{
			EnoceanIdOrg key=new EnoceanIdOrg(senderId,orgSent);
			// Returns false, without changing anything, when the id/org pair is not present.
			if (_receivePortList.ContainsKey(key)) 
			{
				_receivePortList.Remove(key);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Send information of the Teach-in result to the requesting webtool.
		/// </summary>
		/// <param name="result">true on success else false.</param>
        protected void SendTeachInResult(bool result)
        {
            SendTeachInResult(result, false);
        }

		/// <summary>
		/// Send information of the Teach-in result to the requesting webtool.
		/// </summary>
		/// <param name="result">true on success else false.</param>
		/// <param name="differentType">True if different device type than expected.</param>
		protected void SendTeachInResult(bool result,bool differentType)
		{
			// differentType matters only on success. A failure is always reported as Failure.
			TeachInStates state=TeachInStates.Failure;
			if (result) 
			{
				state=TeachInStates.Success;
				if (differentType) 
				{
					state=TeachInStates.SuccessButDifferentType;
				}
			}
			SendTeachInResult(state);
		}

		/// <summary>
		/// Send information of the Teach-in result to the requesting webtool.
		/// </summary>
		/// <param name="state">The state.</param>
		protected void SendTeachInResult(TeachInStates state)
		{
			// The result is only queued when the schema sends visuals offline. Otherwise the call
			// does nothing.
			if (_connector.ConnectInfo!=null && _connector.ConnectInfo.Schema.SendVisual2Offline) 
			{
				_connector.ConnectInfo.Schema.Packs.OfflineVisualizationPack.Enqueue(
					new DataItem(
						ConfigProperties.SndTeachInRslt,
						_connector.ConnectInfo.Schema.Serializer.SerializeByte((byte)state),
						_connector.ConnectInfo.Schema.ControlSystemGuid
						),
					DateTime.Now.Ticks,false);
			}
		}

		/// <summary>
		/// Called when [teach in expired].
		/// </summary>
		/// <returns><c>true</c> if a pending teach-in was reset, <c>false</c> otherwise</returns>
		public virtual bool TeachInExpired()
		{
			// None is sent even when no teach-in was pending. The return value tells whether one
			// was actually cleared.
			SendTeachInResult(TeachInStates.None);
			if (Port2Teachin!=null) 
			{
				Port2Teachin=null;
				TeachinCallback=null;
				return true;
			}
			return false;
		}
		#endregion
	}
}
