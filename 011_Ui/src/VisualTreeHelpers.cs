/*
 * Walks the WPF visual tree. Descendants lazily yields matching nodes below a root, and
 * FindAncestor climbs parents to the nearest node of a type.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

public static class VisualTreeHelpers
{
    public static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
    {
        if (root == null)
        {
            yield break;
        }

        for (int index = 0; index < VisualTreeHelper.GetChildrenCount(root); index++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(root, index);
            if (child != null && child is T)
            {
                yield return (T)child;
            }

            // Recursion runs for every child, matched or not, so matches nested inside a match are
            // also yielded in depth-first pre-order.
            foreach (T descendant in Descendants<T>(child))
            {
                yield return descendant;
            }
        }
    }

    public static T FindAncestor<T>(DependencyObject child) where T : DependencyObject
    {
        // Checking starts at the parent, so the child itself is never returned. Reaching the top
        // without a match yields null.
        DependencyObject parent = VisualTreeHelper.GetParent(child);
        if (parent == null)
        {
            return default(T);
        }

        T match = parent as T;
        if (match != null)
        {
            return match;
        }

        return FindAncestor<T>(parent);
    }
}
