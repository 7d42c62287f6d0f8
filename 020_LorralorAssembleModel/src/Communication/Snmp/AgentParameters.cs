/*
 * Holds community-based SNMP agent settings: protocol version, community string and a flag to skip
 * the reply source check. The default constructor sets version 0 and community "public", and every
 * other constructor chains to it and then overwrites fields, writing the community through Set on
 * its own OctetString. InitializePacket copies the community into version 1 or 2 packets.
 */
using SnmpSharpNet;
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.Model.Communication.Snmp
{
	public class AgentParameters : IAgentParameters
	{
		protected Integer32 _version;

		protected OctetString _community;

		protected bool _disableReplySourceCheck;

		public AgentParameters()
		{
			_version = new Integer32(0);
			_community = new OctetString("public");
			_disableReplySourceCheck = false;
		}

		public AgentParameters(AgentParameters second)
			: this()
		{
			// Writes _version directly, so constructors skip the version check in the setter.
			_version.Value = (int)second.Version;
			_community.Set((byte[])second.Community);
			_disableReplySourceCheck = second._disableReplySourceCheck;
		}

		public AgentParameters(SnmpVersion version)
			: this()
		{
			_version.Value = (int)version;
		}

		public AgentParameters(OctetString community)
			: this()
		{
			_community.Set((byte[])community);
		}

		public AgentParameters(SnmpVersion version, OctetString community)
			: this(version)
		{
			_community.Set((byte[])community);
		}

		public AgentParameters(SnmpVersion version, OctetString community, bool disableReplySourceCheck)
			: this(version, community)
		{
			_disableReplySourceCheck = disableReplySourceCheck;
		}

		public virtual SnmpVersion Version
		{
			get
			{
				return (SnmpVersion)_version.Value;
			}
			set
			{
				// Only Ver1 (value 0) and Ver2 pass; Ver3 throws.
				if (value != 0 && value != SnmpVersion.Ver2)
				{
					throw new SnmpInvalidVersionException("Only SNMPV1 and SNMPV2 are supported.");
				}
				_version.Value = (int)value;
			}
		}

		public Integer32 GetVersion()
		{
			return _version;
		}

		public virtual OctetString Community => _community;

		public bool DisableReplySourceCheck
		{
			get
			{
				return _disableReplySourceCheck;
			}
			set
			{
				_disableReplySourceCheck = value;
			}
		}

		/// <summary>
		/// Valid requires a non-empty community and a raw version of 0 or 1, the two versions the
		/// setter accepts.
		/// </summary>
		public bool Valid()
		{
			if (_community != null && _community.Length > 0 && _version != null && (_version.Value == 0 || _version.Value == 1))
			{
				return true;
			}
			return false;
		}

		public void InitializePacket(SnmpPacket packet)
		{
			if (packet is SnmpV1Packet)
			{
				((SnmpV1Packet)packet).Community.Set((byte[])_community);
				return;
			}
			if (packet is SnmpV2Packet)
			{
				((SnmpV2Packet)packet).Community.Set((byte[])_community);
				return;
			}
			// Any other packet type, such as version 3, throws because it has no community.
			throw new SnmpInvalidVersionException("The packet does not support community.");
		}

		public object Clone()
		{
			// Builds the copy through the public constructor from the current property values.
			return new AgentParameters(Version, Community, DisableReplySourceCheck);
		}
	}
}
