/*
 * Contract with one parameterless entry point that runs a slave-mode reader.
 */
namespace Lorralor.Assemble.Model.Communication.CustomProtocol;

public interface ISlaveModeReader
{
	void SlaveModeReader();
}
