namespace Lorralor.Assemble.Model.Ports
{
    /// <summary>
    /// Interface when alarm not to set
    /// </summary>
    public interface IAlarmBaseMfc
    {
        /// <summary>
        /// Return AlarmBase object
        /// </summary>
        /// <returns>AlarmBase</returns>
        object GetAlarmBase();
    }
}
