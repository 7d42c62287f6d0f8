/*
 * Two-value port kind enum, stored as ushort.
 */
namespace Lorralor.Assemble.ViewModel.Visualization {
    public enum PortBaseType : ushort {
        /// <summary>
        /// Zero, so default(PortBaseType) and unset fields read as Logic.
        /// </summary>
        Logic = 0,
        Basic = 1,
    }
}
