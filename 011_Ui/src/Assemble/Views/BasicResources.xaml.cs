/*
 * Resource dictionary type with no logic beyond its empty constructor.
 */
using System.Windows;

namespace Assemble.Views
{
    /// <summary>Grundlegende Ressourcen.</summary>
    public sealed partial class BasicResources : ResourceDictionary
    {
        public BasicResources()
        {
        }
    }
}
