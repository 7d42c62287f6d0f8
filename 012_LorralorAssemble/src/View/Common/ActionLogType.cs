/*
 * Numbers the kinds of user action, stored as a ushort. Values are set explicitly from 1 to 20, so
 * reordering members does not change them, and the default value 0 names no member.
 */
namespace Lorralor.Assemble.View.Common
{
    /// <summary> Types of logged user actions. </summary>
    public enum ActionLogType : ushort
    {
        Login = 1,
        Logout = 2,
        PropertyChange = 3,
        UserChange = 4,
        ControlSystemChange = 5,
        StatisticExport = 6,
        SystemExport = 7,
        SystemRestart = 8,
        DeleteControlSystem = 9,
        FirmwareUpdate = 10,
        RemovePoints = 11,
        AddPoints = 12,
        UploadSystem = 13,
        UploadTemplate = 14,
        UploadFirmwareUpdate = 15,
        UploadOverview = 16,
        UploadTemplateToSystem = 17,
        ChangeStatisticConfig = 18,
        DownloadTemplate = 19,
        UpdateAddress = 20,
    }
}
