namespace Lorralor.Assemble.ViewModel.Common
{
    /// <summary>
    /// Texts the designer gives its own objects.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// The name of the designer's simulated Futus bus port.
        /// </summary>
        public const string ComPort = "Futus Simulator";
    }
}
