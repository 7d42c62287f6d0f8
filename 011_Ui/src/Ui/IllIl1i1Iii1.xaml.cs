/*
 * Empty WPF resource dictionary class, instantiated through its parameterless constructor.
 */
using LANRERO.Generator.Model.BusinessLogic;
using LANRERO.Generator.Model.Classes;
using System.Windows;
using System.Windows.Controls;

namespace Ui
{
    public sealed class ColorResources : ResourceDictionary
    {
        public ColorResources()
        {
        }
    }
}
