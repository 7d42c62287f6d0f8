/*
 * Simulation settings for a port: an on switch, DoubleN minimum and maximum values, and separate
 * raise and fall toggles, each paired with its own DoubleN value.
 */
using Lorralor.Assemble.Model.Common;

namespace Lorralor.Assemble.ViewModel.Ports
{
    public interface ISimulate
    {
        bool Simulate { get; set; }

        bool SimulateRaise { get; set; }

        DoubleN SimulateMax { get; set; }

        DoubleN SimulateMin { get; set; }

        DoubleN SimulateRaiseValue { get; set; }

        bool SimulateFall { get; set; }

        DoubleN SimulateFallValue { get; set; }
    }
}
