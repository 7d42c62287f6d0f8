/*
 * Code-behind for a WPF resource dictionary; the constructor adds no behaviour.
 */
using System.Windows;

namespace Ui
{
    public sealed partial class ThemeDictionary : ResourceDictionary
    {
        public ThemeDictionary()
        {
        }
    }
}
