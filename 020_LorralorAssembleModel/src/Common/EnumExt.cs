using System;

namespace Lorralor.Assemble.Model.Common;

public static class EnumExt
{
	public static Type GetUnderlyingType(Type enumType) => Enum.GetUnderlyingType(enumType);
}
