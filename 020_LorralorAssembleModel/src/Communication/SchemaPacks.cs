/*
 * Builds and owns seven message and data packs for one schema, optionally tied to one function
 * block, and routes incoming data items into them. The constructor fixes which result types each
 * message pack takes: the offline pack adds TRACE, the online packs take info, warning, error,
 * alarm and port messages. The send methods read the schema's flags (SendVisual2Offline, IsOnline,
 * SendHistory2Online, HasRemoteData) at each call, so switching a flag takes effect on the next
 * item. After Dispose all pack fields are null, so any further Send or Set call throws.
 */
using System;
using Lorralor.Assemble.Model.Common;
using Lorralor.Assemble.Model.Compatibility;
using Lorralor.Assemble.Model.Connect;

namespace Lorralor.Assemble.Model.Communication
{
	public class SchemaPacks : IDisposable
	{
		public MessagePack OfflineMessagePack;

		public MessagePack OnlineMessagePack;

		public MultiMessagePack OnlineMultiMessagePack;

		public DataPack OfflineVisualizationPack;

		public DataPack OnlineVisualizationPack;

		public DataPack OnlineHistoryPack;

		public DataPack RemoteDataPack;

		private SchemaMfc _schema;

		private FunctionBlockMfc _fb;

		/// <summary>
		/// fb must not be null, because its Schema is read before the private constructor runs.
		/// </summary>
		public SchemaPacks(FunctionBlockMfc fb)
			: this(fb.Schema, fb)
		{
		}

		/// <summary>
		/// Without a function block the visualization packs get no control system or block guid;
		/// SetControlSystemGuid and SetFBGuid can supply them later.
		/// </summary>
		public SchemaPacks(SchemaMfc schema)
			: this(schema, null)
		{
		}

		private SchemaPacks(SchemaMfc schema, FunctionBlockMfc fb)
		{
			_schema = schema;
			_fb = fb;
			OfflineMessagePack = new MessagePack();
			MessagePack offlineMessagePack = OfflineMessagePack;
			// TRACE is OR-ed onto whatever item types a new MessagePack starts with, rather than
			// replacing them.
			offlineMessagePack.MessageItemTypes = offlineMessagePack.MessageItemTypes | ResultTypes.TRACE;
			OnlineMessagePack = new MessagePack();
			OnlineMessagePack.MessageItemTypes = ResultTypes.INFO | ResultTypes.WARNING | ResultTypes.ERROR | ResultTypes.ALARM | ResultTypes.PORTMESSAGE;
			OnlineMultiMessagePack = new MultiMessagePack();
			// The repeat interval is taken from the schema here at construction time.
			OnlineMultiMessagePack.MessageRepeatInterval = _schema.MessageRepeatInterval;
			OnlineMultiMessagePack.MessageItemTypes = ResultTypes.INFO | ResultTypes.WARNING | ResultTypes.ERROR | ResultTypes.ALARM | ResultTypes.PORTMESSAGE;
			if (_fb != null)
			{
				// Visualization packs keep only the latest value and are tagged with this schema's
				// control system guid and the block's guid.
				OfflineVisualizationPack = new DataPack(pLatestValueOnly: true, 20, _schema.ControlSystemGuid, _fb.Guid);
				OnlineVisualizationPack = new DataPack(pLatestValueOnly: true, 20, _schema.ControlSystemGuid, _fb.Guid);
			}
			else
			{
				OfflineVisualizationPack = new DataPack(pLatestValueOnly: true);
				OnlineVisualizationPack = new DataPack(pLatestValueOnly: true);
			}
			// History is the only data pack that keeps every value, not only the latest per point,
			// and may not shrink.
			OnlineHistoryPack = new DataPack(pLatestValueOnly: false);
			OnlineHistoryPack.AllowShrink = false;
			RemoteDataPack = new DataPack(pLatestValueOnly: true);
		}

		/// <summary>
		/// All packs are cleared inside one try, in this order, so an exception from one pack
		/// leaves the packs after it uncleared; the failure is reported against the schema instead
		/// of thrown.
		/// </summary>
		public void Clear()
		{
			try
			{
				OnlineMessagePack.Clear();
				OnlineMultiMessagePack.Clear();
				OfflineMessagePack.Clear();
				OnlineVisualizationPack.Clear();
				OfflineVisualizationPack.Clear();
				OnlineHistoryPack.Clear();
				RemoteDataPack.Clear();
			}
			catch (Exception exc)
			{
				MsgMfc.SendExceptionMessage(_schema, "Could not clear packs", exc);
			}
		}

		/// <summary>
		/// Sets the same guid on all seven packs, including history and remote data.
		/// </summary>
		public void SetControlSystemGuid(string sControlSystemGuid)
		{
			OnlineMessagePack.ControlSystemGuid = sControlSystemGuid;
			OnlineMultiMessagePack.ControlSystemGuid = sControlSystemGuid;
			OfflineMessagePack.ControlSystemGuid = sControlSystemGuid;
			OnlineVisualizationPack.ControlSystemGuid = sControlSystemGuid;
			OfflineVisualizationPack.ControlSystemGuid = sControlSystemGuid;
			OnlineHistoryPack.ControlSystemGuid = sControlSystemGuid;
			RemoteDataPack.ControlSystemGuid = sControlSystemGuid;
		}

		/// <summary>
		/// Replaces the block guid list of the two visualization packs with a one-element array;
		/// the history and remote packs are not touched.
		/// </summary>
		public void SetFBGuid(string _guid)
		{
			OnlineVisualizationPack.FBGuids = new string[1] { _guid };
			OfflineVisualizationPack.FBGuids = new string[1] { _guid };
		}

		public void SendVisualOffline(DataItem item)
		{
			SendVisualOffline(item, force: false);
		}

		public void SendVisualOffline(DataItem item, bool force)
		{
			// The non-short-circuit | evaluates both operands; force lets an item reach the
			// offline pack even when SendVisual2Offline is off, and the online state is not
			// checked.
			if (_schema.SendVisual2Offline | force)
			{
				OfflineVisualizationPack.Enqueue(item);
			}
		}

		public void SendVisualOnline(DataItem item)
		{
			if (_schema.IsOnline)
			{
				OnlineVisualizationPack.Enqueue(item);
			}
		}

		/// <summary>
		/// The timestamped variant can feed both visualization packs; the online one gets a new
		/// DataItem built from the same fields, so the two packs never hold the same instance.
		/// </summary>
		public void SendVisual(DataItem item, long lTicks)
		{
			if (_schema.SendVisual2Offline && _schema.IsOnline)
			{
				DataItem item2 = new DataItem(item.Property, item.Value, item.FBGuid, item.FBAddress, item.ConnectorID, item.ConnectionID, item.Modus);
				OfflineVisualizationPack.Enqueue(item, lTicks);
				OnlineVisualizationPack.Enqueue(item2, lTicks);
			}
			else if (_schema.SendVisual2Offline)
			{
				OfflineVisualizationPack.Enqueue(item, lTicks);
			}
			else if (_schema.IsOnline)
			{
				OnlineVisualizationPack.Enqueue(item, lTicks);
			}
		}

		public void SendHistory(DataItem item, long lTicks)
		{
			if (_schema.SendHistory2Online)
			{
				OnlineHistoryPack.Enqueue(item, lTicks);
			}
		}

		public void SendRemoteData(DataItem item, long lTicks)
		{
			// Remote data is queued if either history to online or remote data is enabled on the
			// schema.
			if (_schema.SendHistory2Online || _schema.HasRemoteData)
			{
				RemoteDataPack.Enqueue(item, lTicks);
			}
		}

		public void Dispose()
		{
			// A second Dispose finds _schema null and does nothing.
			if (_schema != null)
			{
				Clear();
				OfflineMessagePack = null;
				OnlineMessagePack = null;
				OnlineMultiMessagePack = null;
				OfflineVisualizationPack = null;
				OnlineVisualizationPack = null;
				OnlineHistoryPack = null;
				RemoteDataPack = null;
				_schema = null;
				_fb = null;
			}
		}
	}
}
