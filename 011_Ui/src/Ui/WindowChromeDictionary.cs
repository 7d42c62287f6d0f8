/*
 * Code-behind for a resource dictionary whose handler copies a cost type chosen in a ListView onto
 * the SystemToCostType in that list's DataContext, then marks the active SettingsWindow as
 * changed.
 */
using LANRERO.Generator.Model.Classes;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Ui
{
   public sealed partial class WindowChromeDictionary : System.Windows.ResourceDictionary
   {
      public WindowChromeDictionary()
      {
      }

      private void OnCostTypeSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
      {
         // A change that only removes items is ignored; otherwise only the first added item is
         // used.
         if (e.AddedItems.Count == 0)
         {
            return;
         }
         ((LANRERO.Generator.Model.Classes.SystemToCostType)((System.Windows.Controls.ListView)e.OriginalSource).DataContext).SystemCostType = (LANRERO.Generator.Model.Classes.SystemCostType)e.AddedItems[0];
         // The predicate is built once and cached in a static field. SingleOrDefault throws if
         // more than one SettingsWindow is active, and the HasChanged write needs one to be
         // active.
         System.Windows.Application.Current.Windows.OfType<SettingsWindow>().SingleOrDefault(WindowChromeDictionary.PredicateCache.CachedPredicate ?? (WindowChromeDictionary.PredicateCache.CachedPredicate = new System.Func<SettingsWindow, bool>(WindowChromeDictionary.PredicateCache.Instance.nt))).HasChanged = true;
      }

      [System.Serializable]
      private sealed partial class PredicateCache
      {
         public static readonly WindowChromeDictionary.PredicateCache Instance = new WindowChromeDictionary.PredicateCache();
         public static System.Func<SettingsWindow, bool> CachedPredicate;

         public PredicateCache()
         {
         }

         /// <summary>
         /// The settings window the user is working in.
         /// </summary>
         internal bool nt(SettingsWindow window)
         {
            return window.IsActive;
         }
      }
   }
}
