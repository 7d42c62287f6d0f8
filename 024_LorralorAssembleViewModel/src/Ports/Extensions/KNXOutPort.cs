/*
 * Wraps a KNX output port model (KNXOutPortMfc) for the designer in the same way as the input
 * port, without setting RefreshAtConfigChange or HideConnectorCount. It offers DPT1, plus DPT5
 * from schema Version8 on. The schema refresh hooks rebuild that list, set the model's serialize
 * compatibility and mark features as changed. Serialization puts a one-byte format version before
 * the base data.
 */
using System;
using System.IO;
using Lorralor.Core.Logging;
using System.Xml.Linq;
using Lorralor.Assemble.Model.Ports;
using Lorralor.Assemble.Model.Ports.Extensions;
using Lorralor.Assemble.ViewModel.Common;
using Lorralor.Assemble.ViewModel.Connect;
using Lorralor.Assemble.ViewModel.Modules;
using Lorralor.Assemble.ViewModel.Ports.Controls.Extensions;
using Lorralor.Assemble.Model.Serializer;
using Lorralor.Assemble.Model.Connect;
using Lorralor.Assemble.Model.Ports.Extensions.KNX;

namespace Lorralor.Assemble.ViewModel.Ports.Extensions
{
	public class KNXOutPort : KNXBasePort, ISerializeMfc
	{
		private const byte KNX_SER_VERS_00 = 1;

		/// <summary>
		/// Ports inside a module get InitModul after initialize has run. Ports built for a function
		/// block skip it.
		/// </summary>
		public KNXOutPort(ModulBase parent, ushort iMAddress)
			: this(new KNXOutPortMfc(parent.ModulMfc, iMAddress))
		{
			InitModul(parent);
		}

		public KNXOutPort(FunctionBlockRss fb, ushort iFBAddress)
			: this(new KNXOutPortMfc(fb, iFBAddress))
		{
		}

		public KNXOutPort(KNXOutPortMfc mfcPort)
			: base(mfcPort)
		{
			initialize();
		}

		private void initialize()
		{
			ResourceName = "Port_1b21f1c4";
			addAvailDatapoints();
			// DPT5 is offered only when the function block's schema is Version8 or later.
			if (FunctionBlock.Schema.SerializeVersion >= SerializeVersion.Version8)
			{
				addAvailDatapoints_8And16();
			}
		}

		public override object GetPortControl()
		{
			return new KNXOut();
		}

		private void addAvailDatapoints()
		{
			AddDesignerType((byte)DataPointTypes.DPT1, DataPointTypes.DPT1.ToString());
		}

		// für Schema 8
		private void addAvailDatapoints_8And16()
		{
			AddDesignerType((byte)DataPointTypes.DPT5, DataPointTypes.DPT5.ToString());
		}

		internal override void onSchemaRefreshPreExecuted(SerializeVersion oldVersion, SerializeVersion newVersion)
		{
			((KNXOutPortMfc)PortMfc).SetSerializeCompatiblity(newVersion);
			_featuresChanged = true;
			base.onSchemaRefreshPreExecuted(oldVersion, newVersion);
		}

		internal override void onSchemaRefreshPostExecuted(SerializeVersion oldVersion)
		{
			((KNXOutPortMfc)PortMfc).SetSerializeCompatiblity(SerializeVersion.v06);
			_featuresChanged = true;
			base.onSchemaRefreshPostExecuted(oldVersion);
		}

		internal override void onSchemaRefreshPreExecuted_8And16(SerializeVersion oldVersion, SerializeVersion newVersion)
		{
			// The list is cleared and rebuilt with both types, so running this twice adds no
			// duplicates.
			DesignerTypes.Clear();
			addAvailDatapoints();
			addAvailDatapoints_8And16();
			((KNXOutPortMfc)PortMfc).SetSerializeCompatiblity(newVersion);
			_featuresChanged = true;
			base.onSchemaRefreshPreExecuted(oldVersion, newVersion);
		}

		internal override void onSchemaRefreshPostExecuted_8And16(SerializeVersion oldVersion)
		{
			// A port set to DPT5 falls back to DPT1, because the rebuilt list below holds only
			// DPT1.
			if (((KNXOutPortMfc)PortMfc).ConfigType == (byte)DataPointTypes.DPT5)
			{
				((KNXOutPortMfc)PortMfc).ConfigType = (byte)DataPointTypes.DPT1;
			}
			DesignerTypes.Clear();
			addAvailDatapoints();
			((KNXOutPortMfc)PortMfc).SetSerializeCompatiblity(SerializeVersion.v07);
			_featuresChanged = true;
			base.onSchemaRefreshPostExecuted(oldVersion);
		}

		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			if (serializer.MFCONLY)
			{
				// nicht bei MFCONLY ausgeben
				return;
			}
			// The version byte goes before the base data, and DeSerialize accepts only
			// KNX_SER_VERS_00. An unknown byte throws NotSupportedException.
			stream.WriteByte(KNX_SER_VERS_00);
			base.Serialize(serializer, stream);
		}

		public void DeSerialize(SerializeMfc serializer, Stream stream)
		{
			byte ver = (byte)stream.ReadByte();
			switch (ver)
			{
				case KNX_SER_VERS_00:
					base.DeSerialize(serializer, stream);
					break;
				default:
					throw new NotSupportedException("Port_fbcbf2f3" + ver.ToString());
			}
		}
	}
}
