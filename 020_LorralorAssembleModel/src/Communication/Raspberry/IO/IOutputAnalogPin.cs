namespace Lorralor.Assemble.Model.Communication.Raspberry.IO
{
    /// <summary>
    /// Represents an analog output pin.
    /// </summary>
    public interface IOutputAnalogPin : System.IDisposable
    {
        /// <summary>
        /// Writes a value to the analog pin.
        /// </summary>
        /// <param name="value">An <see cref="T:AnalogValue"/> value.</param>
        void Write(AnalogValue value);
    }
}
