/*
 * Byte-backed codes naming kinds of control-system task, each with an explicitly pinned value.
 */
namespace Lorralor.Assemble.Model.Database
{
    public enum ControlSystemTaskType : byte
    {
        Export = 0,
        Restart = 1,
        Firmware = 2,
        ExportVisu = 3,
        RefreshVisu = 4,
        MoveToNewIP = 5,
        UpdateAddress = 6
    };
}
