/*
 * Manages the one global schema in GlobalsMfc.Schema: loading it from flash or from newly received
 * bytes, starting and stopping it, and writing its configuration back to flash. Received bytes are
 * placed in NewSchema and NewSchemaRSS, then LoadNewSchemaAsync runs LoadNewSchemaP on its own
 * thread. That method stops the running schema, optionally keeps the stored config pack, resets
 * flash, saves and loads the new schema, and calls Start. LoadSchemaFromFlash tries the stored
 * schema first and falls back to an older backup. Both paths go through LoadSchema, which disposes
 * the old schema, creates a new one and passes it to the other components through SetGlobalSchema.
 */
namespace LANRERO.Runtime.Simulator
{
	using System;
	using System.Threading;
	using System.IO;
	using Lorralor.Assemble.Model.Serializer;
	using Lorralor.Assemble.Model.Connect;
	using Lorralor.Assemble.Model.Communication;
	using Lorralor.Assemble.Model.Common;
	using static Lorralor.Assemble.Model.Common.Processor;
	using Lorralor.Assemble.Model.Ports;
	using Lorralor.Assemble.Model.Compatibility;
	using Lorralor.Assemble.Model.Points;
	using Futus = Lorralor.Assemble.Model.Communication.Torvonix;

	public static class SchemaMgr
	{
		/// <summary>
		/// Held by SaveConfigToFlashP, so saves started on several threads run one after another
		/// and never interleave packing with writing.
		/// </summary>
		private static object LockObject = new object();

		/// <summary>
		/// Set from outside before LoadNewSchemaAsync is called. LoadNewSchemaP sets it back to
		/// null on every path, including the refusal path.
		/// </summary>
		public static byte[] NewSchema = null;
		public static byte[] NewSchemaRSS = null;
		/// <summary>
		/// True from the moment LoadNewSchemaAsync is called until LoadNewSchemaP finishes or
		/// refuses the schema.
		/// </summary>
		public static bool IsLoadingNewSchema = false;

        public static int ModbusSleep = 500;
		
		#region Schema
		/// <summary>
		/// Does nothing when no schema is loaded. Missing points or a missing activation never stop
		/// the schema from starting; they only add an S1511 warning after it has started.
		/// </summary>
		public static void Start()
		{
			if (GlobalsMfc.Schema != null)
			{
				GlobalsMfc.Schema.RuntimeActivated = Framework.IsActivated;
				// The version refresh runs on its own thread, so Start does not wait for it.
				Thread tRefreshVersion = new Thread(new ThreadStart(Framework.RefreshVersion));
				tRefreshVersion.Start();

				LogMfc.Debug("Micro: Checking points...");

				PointsSummary summary = new PointsSummary();
				Calculator.GetTotalPoints(summary, GlobalsMfc.Schema);
				if (summary.TotalPoints > 0)
				{
					if (GlobalsMfc.Schema.Points.Length > 0)
					{
						try
						{
							// Merges the SD pool using a 24-hour window. A failure is only logged,
							// so the point check still goes on with whatever the pool holds.
							Pools.MergeSdPoolWithTime(GlobalsMfc.Schema.Points, new TimeSpan(24, 0, 0));
						}
						catch (Exception e2)
						{
							LogMfc.Debug("Points: " + e2.Message);
						}
					}

					int currentPoints = new Pool().GetPoints();

					// For example, 120 points needed with 100 in the pool gives HasEnoughPoints =
					// false. The schema is still started below.
					if (summary.TotalPoints > currentPoints)
					{
						LogMfc.Debug("Micro: Not enough points available! (Existing: " + currentPoints +
										" / Needed: " + summary.TotalPoints + ")");

						GlobalsMfc.Schema.HasEnoughPoints = false;
					}
					else
					{
						LogMfc.Debug("Micro: Points checked! (Existing: " + currentPoints +
										" / Needed: " + summary.TotalPoints + ")");
						GlobalsMfc.Schema.HasEnoughPoints = true;

					}
				}
				else
				{
					LogMfc.Debug("Micro: No points needed!");
					GlobalsMfc.Schema.HasEnoughPoints = true;
				}

				Framework.PrintDeviceInfo();

				LogMfc.Debug("Micro: Starting schema (version " + GlobalsMfc.Schema.LoadedVersionNumber.ToString() + ") ... Please wait!");
				try
				{
					// The version file is written on a best-effort basis; any write error is
					// swallowed.
					File.WriteAllText(FlashMfc.SchemaDirectoryName + "version", GlobalsMfc.Schema.LoadedVersionNumber.ToString());
				}
				catch (Exception)
				{
				}

				// Visualization data stays blocked while the schema and client start. The finally
				// block clears the block even if Schema.Start throws.
				Framework.Server.BlockVisualizationData = true;

				try
				{
					GlobalsMfc.Schema.Start();

					#region Client

					if (GlobalsMfc.Schema.IsOnline)
					{
						Framework.Client.Start();
					}
                    #endregion
					

					MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.S1011); // Micro start
					
					if (!GlobalsMfc.Schema.HasEnoughPoints)
					{
						MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.S1511, new string[] { "Punkte fehlen!" }); // Points warning
					}

					if (!Framework.IsActivated)
					{
						MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.S1511, new string[] { "Runtime nicht aktiviert!" });
					}

					Framework.LoadedSchemaStarted();
				}
				finally
				{
					Framework.Server.BlockVisualizationData = false;
				}

			}
		}

		/// <summary>
		/// Raises the client request interval to its maximum, then stops the client and the schema,
		/// and finally releases the COM ports. Does nothing when no schema is loaded.
		/// </summary>
		public static void Stop()
		{
			if (GlobalsMfc.Schema != null)
			{
				GlobalsMfc.Schema.ClientRequestInterval = uint.MaxValue;

				if (Framework.Client != null) Framework.Client.Stop();

				GlobalsMfc.Schema.Stop();

				GlobalsMfc.Schema.DisconnectComPorts();
			}
		}

		/// <summary>
		/// Each call starts a new thread. Overlapping saves queue on LockObject.
		/// </summary>
		public static void SaveConfigToFlashAsyncP()
		{
			Thread t = new Thread(new ThreadStart(SchemaMgr.SaveConfigToFlashP));
			t.Priority = ThreadPriority.Normal;
			t.Start();
		}

		public static void SaveConfigToFlashAsyncPForce()
		{

            Thread t = new Thread(new ThreadStart(SchemaMgr.SaveConfigToFlashPForce));
			t.Priority = ThreadPriority.Normal;
			t.Start();
		}

		public static void SaveConfigToFlashP()
		{
			SaveConfigToFlashP(false);
		}

		public static void SaveConfigToFlashPForce()
		{
			SaveConfigToFlashP(true);
		}

		/// <summary>
		/// Packs the flash data and compares LastModifiedTicks before and after packing. Without
		/// force, it writes only when packing changed the ticks: 100 before and 100 after skips the
		/// write, while 100 before and 105 after saves.
		/// </summary>
		public static void SaveConfigToFlashP(bool force)
		{
			MonitorExt.Enter(LockObject);
			try
			{
				long lastFlashData = GlobalsMfc.Schema.FlashConfigPack.LastModifiedTicks;

				ThreadManager.Wait4Single();

				GlobalsMfc.Schema.PackFlashData();

				ThreadManager.Wait4Single();

				if (force || lastFlashData != GlobalsMfc.Schema.FlashConfigPack.LastModifiedTicks)
				{
					LogMfc.Debug("Micro: Saving configs to flash..");

					ResultInfo resultSaveConfig = Futus.ModulIO.SaveConfigPack(GlobalsMfc.Schema.FlashConfigPack);
					MsgMfc.SendResult(GlobalsMfc.Schema, resultSaveConfig, Framework.Trace, false);

					ThreadManager.Wait4Single();

					LogMfc.Debug("Micro: Saving configs to flash finished!");
				}
			}
			finally
			{
				Monitor.Exit(LockObject);
			}
		}

		/// <summary>
		/// The order of steps matters. Stop runs before anything else, and a kept config pack must
		/// be read before ResetFlash erases flash. Loading goes on even when saving the schema to
		/// flash failed; that failure is only reported.
		/// </summary>
		public static void LoadNewSchemaP()
		{
            // Without a valid license the received schema is dropped, the loading flag is cleared
            // and a negative answer is sent, so the running schema is left untouched.
            if (!LicenseKey.IsValid())
			{
				LogMfc.Debug("OnStart error -12: Service is not activated!");
				// The received schema is dropped and refused, so the worker may take the next one.
				NewSchema = null;
				NewSchemaRSS = null;
				IsLoadingNewSchema = false;
				Framework.Server.SendLoadAnswer(false);
				return;
			}

			LED.SetState(LEDState.LOAD_SCHEMA);

			Stop();

			ConfigPack configPack = null;
			// When KeepConfig is set, the current config pack is read here, before flash is reset,
			// so it can be applied again to the new schema.
			if (GlobalsMfc.KeepConfig)
			{
				configPack = new ConfigPack();
				LoadConfigPackFromFlash(configPack);
			}

			FlashMfc.ResetFlash();

			// Save schema
			ResultInfo resultSaveSchema = Futus.ModulIO.SaveSchema(NewSchema);
			MsgMfc.SendResult(null, resultSaveSchema, Framework.Trace, false);
			if(resultSaveSchema.CanContinue && Framework.Trace)
			{
				MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.S1001, new string[]{"Micro:", "Schema"}); // Configs successfully saved!
			}
			
			// Load schema

			if (LoadSchema(NewSchema, configPack).CanContinue)
			{
				if (GlobalsMfc.KeepConfig)
				{
					GlobalsMfc.KeepConfig = false;
					// KeepConfig is cleared so the kept pack is applied only once. Port configs
					// are ignored so the new schema keeps its own port settings.
					LoadConfigFromFlash(configPack, true);
				}

				// Save schema configuration
				ResultInfo resultSaveConfig = Futus.ModulIO.SaveConfigPack(GlobalsMfc.Schema.FlashConfigPack);
				MsgMfc.SendResult(null, resultSaveConfig, Framework.Trace, false);
				
				Framework.Server.SendLoadAnswer(true);
			}
			else
			{
				MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.S1005, new string[]{"Micro:", "Schema"}); // Could not load schema!
				Framework.Server.SendLoadAnswer(false);
			}

			// Runs after both success and failure. Start is called in either case and does nothing
			// if GlobalsMfc.Schema is null.
			NewSchema = null;

			// The RSS schema is written only when one was received with the schema.
			if (NewSchemaRSS != null)
			{
				Futus.ModulIO.SaveRssSchema(NewSchemaRSS);
			}

			NewSchemaRSS = null;

			IsLoadingNewSchema = false;

			Start();
		}

		public static void LoadNewSchemaAsync()
		{
			// The flag is set before the thread starts, so callers see the load as in progress
			// right away.
			IsLoadingNewSchema = true;

			Thread t = new Thread(new ThreadStart(SchemaMgr.LoadNewSchemaP));
			t.Start();
		}

		/// <summary>
		/// Returns true only when the primary schema or the older backup was deserialized. An empty
		/// schema read from flash returns false with a log entry only.
		/// </summary>
		public static bool LoadSchemaFromFlash()
		{
			if (!LicenseKey.IsValid())
			{
				LogMfc.Debug("OnStart error -13: Service is not activated!");
				return false;
			}

			LED.SetState(LEDState.LOAD_SCHEMA);

			byte[] schema = new byte[0];
			long dateTicks = 0;
			bool schemaIsMerged = false;

			ResultInfo result = Futus.ModulIO.LoadSchema(ref schema, ref dateTicks, out schemaIsMerged);
			if(schema.Length == 0)
			{
				LogMfc.Debug("No schema found!");
				return false;
			}

			if (result.CanContinue)
			{
				ConfigPack configPack = new ConfigPack();
				result = LoadConfigPackFromFlash(configPack);

				if(Framework.Trace)
				{
					MsgMfc.SendMessage(null, SystemMessageId.S1002, new string[]{"Micro:", "Schema " + new System.DateTime(dateTicks).ToString()}); // Schema loaded!
				}
				
				// The config pack result is combined with the schema load result through
				// ResultInfo.Add before CanContinue is checked.
				result = ResultInfo.Add(result, LoadSchema(schema, configPack));
				if (result.CanContinue)
				{
					if(schemaIsMerged)
					{
						// When merged with a server schema, we have to save the new merged schema to flash
						MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.S4303);
					}


					LoadConfigFromFlash(configPack);
					return true;
				}
				else
				{
					// The older backup is tried only when the primary schema was read but could
					// not be loaded. If the backup loads, RestoreSchemaBackupOld is called
					// afterwards.
					result = Futus.ModulIO.LoadSchemaBackupOld(ref schema, ref dateTicks);
					if(schema.Length == 0)
					{
						LogMfc.Debug("No schema backup found!");
						return false;
					}

					if (result.CanContinue)
					{
						configPack = new ConfigPack();
						result = LoadConfigPackFromFlash(configPack);

						if(Framework.Trace)
						{
							MsgMfc.SendMessage(null, SystemMessageId.S1002, new string[]{"Micro:", "Schema Backup " + new System.DateTime(dateTicks).ToString()}); // Schema loaded!
						}
				
						result = ResultInfo.Add(result, LoadSchema(schema, configPack));
						if (result.CanContinue)
						{
							Futus.ModulIO.RestoreSchemaBackupOld();

							LoadConfigFromFlash(configPack);
							return true;
						}
					}
					else
					{
						MsgMfc.SendMessage(null, SystemMessageId.S1006, new string[]{"Micro: ", "Schema"}); //{"Schema konnte nicht geladen werden"}
						MsgMfc.SendResult(null, result);
					}

					// Reached when the backup was read but failed to load. The S1006 message is
					// sent only when reading the backup itself failed.
					return false;
				}
			}
			else
			{
				MsgMfc.SendMessage(null, SystemMessageId.S1006, new string[]{"Micro: ", "Schema"}); //{"Schema konnte nicht geladen werden"}
				MsgMfc.SendResult(null, result);

				return false;
			}
		}

		/// <summary>
		/// Fills the given pack from flash. On failure it sends S1006, reports the result and sets
		/// the SCHEMA_ERROR LED state before returning the result.
		/// </summary>
		static ResultInfo LoadConfigPackFromFlash(ConfigPack pack)
		{
			ResultInfo resultOk = ResultInfo.OK;

			resultOk = ResultInfo.Add(resultOk, Futus.ModulIO.LoadConfigPack(pack));

			if (!resultOk.CanContinue)
			{
				MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.S1006, new string[]{"Micro:", "ConfigPack"}); //{"Konfiguration konnte nicht geladen werden"}
				MsgMfc.SendResult(GlobalsMfc.Schema, resultOk);
				LED.SetState(LEDState.SCHEMA_ERROR);
			}

			return resultOk;
		}

		public static ResultInfo LoadConfigFromFlash(ConfigPack pack)
		{
			return LoadConfigFromFlash(pack, false);
		}

		/// <summary>
		/// Always returns ResultInfo.OK. An exception from LoadFlashConfigPack is only logged, sent
		/// as S1006 and shown as SCHEMA_ERROR, so callers cannot see the failure in the result.
		/// </summary>
		public static ResultInfo LoadConfigFromFlash(ConfigPack pack, bool ignorePortConfigs)
		{
			ResultInfo resultOk = ResultInfo.OK;

			try
			{
				LogMfc.Debug("Loading " + pack.Count + " configs..");
				GlobalsMfc.Schema.LoadFlashConfigPack(pack, ignorePortConfigs);
				if(Framework.Trace)
				{
					MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.S1002, new string[]{"Micro:", "ConfigPack"}); // Schema loaded!
				}
			}
			catch (Exception e)
			{
				MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.S1006, new string[]{"Micro:", "ConfigPack"}); //{"Konfiguration konnte nicht geladen werden"}
				LogMfc.Debug("ERROR: " + e.Message + " STACKTRACE: " + e.StackTrace);
				LED.SetState(LEDState.SCHEMA_ERROR);
			}

			return resultOk;
		}

		/// <summary>
		/// Wraps the bool loader in a ResultInfo. After a successful load, failing to read the
		/// network config is only logged and the load still counts as OK.
		/// </summary>
		public static ResultInfo LoadSchema(byte[] baSchema, ConfigPack pack)
		{
			ResultInfo result = null;

			if (LoadSchema(new SerializeMfc(true), baSchema, pack))
			{
				result = ResultInfo.OK;
				
				try
				{
					Lorralor.Assemble.Model.Common.NetworkConfiguration config = new Lorralor.Assemble.Model.Common.NetworkConfiguration();
					config = Framework.NetworkManager.ReadConfig();
					GlobalsMfc.Schema.LocalNetworkConfig = config;
				}
				catch(Exception e)
				{
					LogMfc.DebugExc("Cant read local ip! Network Send Ports with placeholder will not work correctly!",e);
				}
			}
			else
			{
				result = new ResultInfo(SystemMessageId.S1006, new string[]{"Micro: ", "Schema (CORRUPTED)"}); // Schema konnte nicht geladen werden" (Datenfehler!)
				MsgMfc.SendMessage(GlobalsMfc.Schema, SystemMessageId.S1006, new string[]{"Micro: ", "Schema (CORRUPTED)"}); //{"Schema konnte nicht geladen werden" (Datenfehler!)}
			}

			return result;
		}

		/// <summary>
		/// Returns false on any exception and sets the SERIALIZE_ERROR LED state.
		/// </summary>
		static bool LoadSchema(SerializeMfc serializer, byte[] schema, ConfigPack pack)
		{
			bool succeeded = false;

			try
			{
				LogMfc.Debug("Micro: Loading schema... Please wait!");

				using (MemoryTributary ms = new MemoryTributary(schema))
				{
					if (GlobalsMfc.Schema != null)
					{
						GlobalsMfc.Schema.Dispose();
						GlobalsMfc.Schema = null;
						// SetGlobalSchema is called with a null schema so the other components
						// drop the disposed schema before a new one is created.
						SetGlobalSchema();
					}

					InitializeSchema();
					SetGlobalSchema();
					
					// Subscribed before DeSerialize so the handler is already in place when
					// interfaces get loaded; it initializes the COM ports in simulation mode.
					GlobalsMfc.Schema.InterfacesLoaded += new RssEventHandler(Schema_InterfacesLoaded);
					
					// With a pack, the schema takes its configuration from flash. Without one, it
					// keeps the configuration stored in the serialized schema.
					if (pack != null)
					{
						GlobalsMfc.Schema.LoadConfigurationFromFlash = true;
						GlobalsMfc.Schema.Configuration = pack.SchemaConfiguration;
					}
					else
					{
						GlobalsMfc.Schema.LoadConfigurationFromFlash = false;
					}

					GlobalsMfc.Schema.SimulateInterfaces = true;
					GlobalsMfc.Schema.DeSerialize(serializer, ms);

					if (pack != null)
					{
						// The pack is stamped with the control system GUID of the schema just
						// loaded.
						pack.ControlSystemGuid = GlobalsMfc.Schema.ControlSystemGuid;
					}

					if (Framework.PDC is ProcessDataOnline)
					{
						((ProcessDataOnline) Framework.PDC).RefreshHostname();
					}
					GlobalsMfc.Schema.BeforeChangeTime +=new RssEventHandler(Schema_BeforeChangeTime);
					GlobalsMfc.Schema.AfterChangeTime +=new RssEventHandler(Schema_AfterChangeTime);
				}

				succeeded = true;
				
				LogMfc.Debug("Micro: Schema loaded!");
			}
			catch (Exception e)
			{
				MsgMfc.SendExceptionMessage(GlobalsMfc.Schema, "LoadSchema", e);
				LED.SetState(LEDState.SERIALIZE_ERROR);
			}

			return succeeded;
		}

		private static void Schema_InterfacesLoaded(object sender)
		{
			GlobalsMfc.Schema.InitializeAndSimulateComPorts();
		}

		/// <summary>
		/// If the client is online and running, and its last config success is under 60 s old and
		/// differs from the start value, pending messages are sent first, then it waits 2 s. Ticks
		/// divided by 10,000,000 give seconds, so 45 s ago gives 45 &lt; 60. The client is then
		/// stopped and IsRunning is cleared before the time change.
		/// </summary>
		private static void Schema_BeforeChangeTime(object sender)
		{
			if(Framework.Client != null && GlobalsMfc.Schema.IsOnline && Framework.Client.IsRunning)
			{
				if((DateTime.Now.Ticks - Framework.Client.LastConfigSucceeded) / 10000000 < 60)
					if(Framework.Client.StartConfigSucceeded != Framework.Client.LastConfigSucceeded)
					{
						LogMfc.Debug(DateTime.Now.ToString() + " Framework: Sending and receiving Messages...");
						Framework.Client.SendMessageData();
						Framework.Client.SendMultiMessageData();
						Thread.Sleep(2000);
					}

				Framework.Client.Stop();
				LogMfc.Debug(DateTime.Now.ToString() + " Framework: Sending and receiving Messages succeeded");
			}
			Framework.IsRunning = false;

			Thread.Sleep(1000);
		}

		
		/// <summary>
		/// Undoes the before-change handler: it marks the framework as running, restarts the worker
		/// thread and, when online, resets the client ticks and starts the client again.
		/// </summary>
		private static void Schema_AfterChangeTime(object sender)
		{
			Framework.IsRunning = true;
			Framework.StartWorkerThread();
			if(Framework.Client != null && GlobalsMfc.Schema.IsOnline)
			{
				Framework.Client.ResetTicks();
				Framework.Client.Start();
			}
		}


		#endregion Schema

		static void InitializeSchema()
		{
			// The schema is built with the simulator port factory, and its function block is bound
			// back to the same schema instance.
			GlobalsMfc.Schema = new SchemaMfc(new PortFactoryMfc());
			GlobalsMfc.Schema.FunctionBlock = new FunctionBlockMfc(GlobalsMfc.Schema);
		}

		/// <summary>
		/// Passes the current schema, which may be null, to the logic queue, the server, the online
		/// process data and the client. Each call also stops the server's network clients.
		/// </summary>
		private static void SetGlobalSchema()
		{
			LogicQueue.Schema = GlobalsMfc.Schema;

			Framework.Server.Schema = GlobalsMfc.Schema;
			Framework.Server.StopNetClients();

			if (Framework.PDC is ProcessDataOnline)
			{
				((ProcessDataOnline) Framework.PDC).SetGlobalSchema(GlobalsMfc.Schema);
			}

			Framework.Client.SetSchema(GlobalsMfc.Schema);
		}
	}
}
