/*
 * Packet type whose parse and fill overrides do nothing, so no data or optional data is read or
 * written; it passes zero for each of the base constructor's three arguments.
 */
namespace Lorralor.Assemble.Model.Communication.EnOcean.Core.Packets
{
	public class UnknownPacket : ESP3BasicPacket
	{
		protected internal override void ParseData()
		{
		}

		protected internal override void ParseOptionalData()
		{
		}

		protected internal override void FillData()
		{
		}

		protected internal override void FillOptionalData()
		{
		}

		public UnknownPacket() : base(0, 0, 0)
		{
		}
	}
}
