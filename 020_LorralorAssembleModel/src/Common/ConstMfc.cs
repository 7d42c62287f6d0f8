using Lorralor.Assemble.Model.Modules;

namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// Runtime constants that the settings may change.
/// </summary>
public static class ConstMfc
{
	/// <summary>
	/// Seconds between two visualization sends to the online server.
	/// </summary>
	public static uint OnlineVisualInterval = 10;

	/// <summary>
	/// Seconds between two configuration requests to the online server.
	/// </summary>
	public static uint ClientRequestInterval = 10;

	/// <summary>
	/// The Phoenix order number of a module type. The module type codes keep the last digits of
	/// the order number: Axioline Smart Elements below 10000 (8128 is 1088128), Axioline F from
	/// 18000 (18064 is 2688064) and from 20000 (22072 is 2702072). Other types give 0.
	/// </summary>
	public static int GetPhoenixNumber(ushort modulType)
	{
		int code = modulType;
		string name = ((ModulTypes)modulType).ToString();
		if (!name.StartsWith("PhoenixAXL")) return 0;
		if (code < 10000) return 1080000 + code;
		if (code < 20000) return 2670000 + code;
		return 2680000 + code;
	}
}
