namespace Lorralor.Assemble.Model.Communication.Raspberry.IO.Interop
{
    /// <summary>
    /// Represents a file.
    /// </summary>
    public interface IFile : System.IDisposable
    {
        /// <summary>
        /// Gets the descriptor.
        /// </summary>
        int Descriptor { get; }

        /// <summary>
        /// Gets the filename.
        /// </summary>
        string Filename { get; }
    }
}
