using System;

namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// What a member is for a remote message: property reads and invocations.
/// </summary>
public enum MessageType : byte
{
	Property,
	Invoke
}

/// <summary>
/// Marks a member with the message codes under which it is read or invoked: three pairs of
/// message type and code.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
public sealed class AttributeManagerAttribute : Attribute
{
	public AttributeManagerAttribute(MessageType type1, byte code1, MessageType type2, byte code2, MessageType type3, byte code3)
	{
		Types = new[] { type1, type2, type3 };
		Codes = new[] { code1, code2, code3 };
	}

	public MessageType[] Types { get; }

	public byte[] Codes { get; }
}
