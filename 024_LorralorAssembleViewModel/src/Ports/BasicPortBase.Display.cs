namespace Lorralor.Assemble.ViewModel.Ports
{
    public abstract partial class BasicPortBase
    {
        /// <summary>
        /// Between a module's address and the pin in a port's module assignment ("12.3").
        /// </summary>
        public const string DISPLAY_MODUL_SEPARATOR = ".";
    }
}
