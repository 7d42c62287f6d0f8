namespace Lorralor.Assemble.Model.Communication.Raspberry.IO
{
    /// <summary>
    /// Represents a binary output pin.
    /// </summary>
    public interface IOutputBinaryPin : System.IDisposable
    {
        /// <summary>
        /// Writes the state of the output pin.
        /// </summary>
        /// <param name="state">
        /// To set the pin high <c>true</c>; to set the pin low <c>false</c>.
        /// </param>
        void Write(bool state);
    }
}
