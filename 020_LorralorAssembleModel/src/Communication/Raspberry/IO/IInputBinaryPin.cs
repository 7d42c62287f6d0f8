namespace Lorralor.Assemble.Model.Communication.Raspberry.IO
{
    /// <summary>
    /// Represents a binary input pin.
    /// </summary>
    public interface IInputBinaryPin : System.IDisposable
    {
        /// <summary>
        /// Reads whether the input pin is high.
        /// </summary>
        /// <returns>
        /// A value indicating whether the input pin is high.
        /// </returns>
        bool Read();

        /// <summary>
        /// Waits for the value of the input pin to change to high or low.
        /// </summary>
        /// <param name="waitForUp">
        /// <c>true</c> to wait for the value of the pin to change to high;
        /// <c>false</c> to wait for the value of the pin to change to low.
        /// </param>
        /// <param name="timeout">
        /// A <see cref="T:System.TimeSpan"/> value that is at least -1, indicating how long to wait before timing out.
        /// Use a value of -1 to wait indefinitely.
        /// </param>
        void Wait(bool waitForUp = true, System.TimeSpan timeout = default(System.TimeSpan));
    }
}
