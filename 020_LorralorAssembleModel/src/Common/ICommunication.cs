/*
 * Contract for a link that reports availability and sends visualization DataPacks.
 */
using Lorralor.Assemble.Model.Communication;

namespace Lorralor.Assemble.Model.Common;

public interface ICommunication
{
	bool IsAvailable { get; }

	bool SendVisualizationPack(DataPack visualizationPack);
}
