namespace Lorralor.Assemble.Model.Common;

/// <summary>
/// The kind of a port's connector that takes the type of whatever is connected to it; it starts
/// as a number (the value of PortConnectorValueTypes.Number).
/// </summary>
public enum InputOutputTyp : byte
{
	Port = 3
}
