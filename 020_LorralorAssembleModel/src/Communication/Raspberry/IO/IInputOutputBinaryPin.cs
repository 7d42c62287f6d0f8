namespace Lorralor.Assemble.Model.Communication.Raspberry.IO
{
    /// <summary>
    /// Represents a binary input/output pin.
    /// </summary>
    public interface IInputOutputBinaryPin : IInputBinaryPin, IOutputBinaryPin, System.IDisposable
    {
        /// <summary>
        /// Configures the binary pin as an input only pin.
        /// </summary>
        void AsInput();

        /// <summary>
        /// Configures the binary pin as an input/output pin.
        /// </summary>
        void AsOutput();
    }
}
