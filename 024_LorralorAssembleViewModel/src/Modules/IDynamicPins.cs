/*
 * Contract for modules with a variable set of pins, exposing an int-to-string address map, a start
 * index for dynamic pins, the pin type, address labels and a check of a text address against
 * existing ones.
 */
using System;

namespace Lorralor.Assemble.ViewModel.Modules
{

    /// <summary>
    /// Special case: dali modul
    /// </summary>
    public interface IDynamicPins
    {
        System.Collections.Generic.Dictionary<int, string> AddressAssignment { get; }

        int GetDynamicPinStart();

        bool CanAddAndRemovePins { get; }

        Type DynamicPinType { get; }

        string AddressLabel { get; }

        string InvalidAddressLabel { get; }


        ushort ValidatePinAddress(System.Collections.Generic.List<string> existingAddresses, string textAddress);
    }
}
