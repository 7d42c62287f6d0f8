/*
 * Abstract base for SNMP ASN types whose value can be set from a string.
 */
using SnmpSharpNet;
namespace Lorralor.Assemble.Model.Communication.Snmp
{
	public abstract class AsnStringType : AsnType
	{
		public abstract void Set(string value);
	}
}
