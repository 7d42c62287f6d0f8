/*
 * Availability and connection are read-only, the active flag and status can be set, and
 * Input2Current is the one action.
 */
namespace Lorralor.Assemble.Model.Ports
{
    public interface IManualModeMfc
    {
        bool ManualModeIsAvailable { get; }
        bool ManualModeIsActive { get; set; }
        bool ManualModeIsConnected { get; }
        bool ManualModeStatus { get; set; }
        void Input2Current();
    }
}
