/*
 * Code-behind for a resource dictionary, adding nothing beyond construction.
 */
using System.Windows;

namespace Ui
{
   public sealed partial class ControlsDictionary : System.Windows.ResourceDictionary
   {
      public ControlsDictionary()
      {
      }
   }
}
