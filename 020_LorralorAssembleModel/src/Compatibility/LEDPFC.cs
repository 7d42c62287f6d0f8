/*
 * Two colour codes, Green 1 and Red 2; 0 has no name.
 */
namespace Lorralor.Assemble.Model.Compatibility
{
    public enum LEDPFC
    {
        Green = 1,
        Red = 2
    }
}
