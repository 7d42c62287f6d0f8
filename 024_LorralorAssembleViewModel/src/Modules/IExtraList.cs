/*
 * Contract for an editable list of byte-keyed strings; ObservableCollection raises change
 * notifications so bound views update, and Validate reports the result as a bool.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Lorralor.Assemble.ViewModel.Modules
{
    /// <summary>
    /// Special case: dali modul
    /// </summary>
    public interface IExtraList
    {
        ObservableCollection<KeyValuePair<byte, string>> Items { get; }
        string Label { get; }
        string KeyLabel { get; }
        string ValueLabel { get; }
        bool Validate();
    }
}
