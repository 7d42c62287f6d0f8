/*
 * Names three kinds of address: own, system and delivery.
 */
namespace LANRERO.Generator.Model.Classes
{
    public enum AddressTypes
    {
        Own,
        System,
        Delivery
    }
}
