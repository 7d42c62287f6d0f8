/*
 * Contract for objects told of mode changes, with values and an integer mode.
 */
namespace Lorralor.Assemble.Model.Common;

public interface IModeObject
{
	void SignalModeChanged();

	void DoModeChanged(object oValues, int iModus);
}
