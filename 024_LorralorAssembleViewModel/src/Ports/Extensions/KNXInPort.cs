/*
 * Wraps a KNX input port model (KNXInPortMfc) for the designer. It offers data point type DPT1,
 * plus DPT5 when the function block's schema is Version8 or later, and keeps that list in step
 * when the schema is raised or lowered. Constructors build or take the model port, then initialize
 * sets the display flags and fills the type list. The schema refresh hooks rebuild the list, set
 * the model's serialize compatibility and mark features as changed. Serialization puts a one-byte
 * format version before the base data, and deserialization checks it.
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
	public class KNXInPort : KNXBasePort, ISerializeMfc
	{
		private const byte KNX_SER_VERS_00 = 1;

		/// <summary>
		/// Used for ports that belong to a module: InitModul links the port to its parent after the
		/// chained constructor has run initialize. The function-block constructor skips this step.
		/// </summary>
		public KNXInPort(ModulBase parent, ushort iMAddress)
			: this(new KNXInPortMfc(parent.ModulMfc, iMAddress))
		{
			InitModul(parent);
		}

		public KNXInPort(FunctionBlockRss fb, ushort iFBAddress)
			: this(new KNXInPortMfc(fb, iFBAddress))
		{
		}

		public KNXInPort(KNXInPortMfc mfcPort)
			: base(mfcPort)
		{
			initialize();
		}

		private void initialize()
		{
			RefreshAtConfigChange = true;
			HideConnectorCount = true;
			ResourceName = "Port_9b6414c2";
			addAvailDatapoints();
			// DPT5 is added only from schema Version8 on, so an older schema leaves DPT1 as the
			// only choice.
			if (FunctionBlock.Schema.SerializeVersion >= SerializeVersion.Version8)
			{
				addAvailDatapoints_8And16();
			}
		}

		public override object GetPortControl()
		{
			return new KNXIn();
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
			((KNXInPortMfc)PortMfc).SetSerializeCompatiblity(newVersion);
			_featuresChanged = true;
			base.onSchemaRefreshPreExecuted(oldVersion, newVersion);
		}

		internal override void onSchemaRefreshPostExecuted(SerializeVersion oldVersion)
		{
			((KNXInPortMfc)PortMfc).SetSerializeCompatiblity(SerializeVersion.v06);
			_featuresChanged = true;
			base.onSchemaRefreshPostExecuted(oldVersion);
		}

		internal override void onSchemaRefreshPreExecuted_8And16(SerializeVersion oldVersion, SerializeVersion newVersion)
		{
			// Clearing first lets the list be rebuilt as DPT1 plus DPT5 without duplicates,
			// whatever it held before.
			DesignerTypes.Clear();
			addAvailDatapoints();
			addAvailDatapoints_8And16();
			((KNXInPortMfc)PortMfc).SetSerializeCompatiblity(newVersion);
			_featuresChanged = true;
			base.onSchemaRefreshPreExecuted_8And16(oldVersion, newVersion);
		}

		internal override void onSchemaRefreshPostExecuted_8And16(SerializeVersion oldVersion)
		{
			// DPT5 drops out of the list on the way back, so a port set to DPT5 is moved to DPT1
			// before the list is cut down to DPT1 alone.
			if (((KNXInPortMfc)PortMfc).ConfigType == (byte)DataPointTypes.DPT5)
			{
				((KNXInPortMfc)PortMfc).ConfigType = (byte)DataPointTypes.DPT1;
			}
			DesignerTypes.Clear();
			addAvailDatapoints();
			((KNXInPortMfc)PortMfc).SetSerializeCompatiblity(SerializeVersion.v07);
			_featuresChanged = true;
			base.onSchemaRefreshPostExecuted_8And16(oldVersion);
		}

		public void Serialize(SerializeMfc serializer, Stream stream)
		{
			if (serializer.MFCONLY)
			{
				// nicht bei MFCONLY ausgeben
				return;
			}
			// The version byte is written before the base data. DeSerialize reads it first and
			// accepts only KNX_SER_VERS_00, so both sides must change together.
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
					// Any other version byte, for example 2, ends deserialization with
					// NotSupportedException, with the value appended to the message.
					throw new NotSupportedException("Port_4739bbe8" + ver.ToString());
			}
		}
	}
}
