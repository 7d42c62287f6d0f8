namespace Lorralor.Assemble.Model.Communication.Raspberry.IO
{
    /// <summary>
    /// Represents an analog input pin.
    /// </summary>
    public interface IInputAnalogPin : System.IDisposable
    {
        /// <summary>
        /// Reads the value of the analog pin.
        /// </summary>
        /// <returns>The value read from the analog pin.</returns>
        AnalogValue Read();
    }
}
