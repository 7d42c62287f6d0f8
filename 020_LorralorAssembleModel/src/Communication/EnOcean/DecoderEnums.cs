/*
 * EnOcean connection kinds, ESP3 and EVC, and the possible teach-in states.
 */
namespace Lorralor.Assemble.Model.Communication.EnOcean;

public enum ConnectionTypes
{
	ESP3,
	EVC
}
public enum TeachInStates
{
	None,
	Active,
	Success,
	Failure,
	SuccessButDifferentType
}
