/*
 * Enumerates five system categories, ranging from private house to industry.
 */
namespace LANRERO.Generator.Model.Classes
{
    public enum SystemTypes
    {
        PrivateHouse,
        MultiFlatHouse,
        Hotel,
        Business,
        Industry
    }
}
