/*
 * Depth-first searches of the WPF visual tree, downward for a descendant and upward for an
 * ancestor, matched by type.
 */
using System.Windows;
using System.Windows.Media;

namespace BraveTor.Commons
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// First descendant of type T, depth first, or null.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found) return found;
                // The recursion goes deep before it moves to the next sibling, so a match inside
                // the first child wins over a later sibling that is itself a match.
                T descendant = child.FindChild<T>();
                if (descendant != null) return descendant;
            }
            return null;
        }

        /// <summary>
        /// Nearest ancestor of type T, or null.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            // The search starts at the parent, so the element itself is never returned even if it
            // is a T.
            DependencyObject parent = VisualTreeHelper.GetParent(child);
            while (parent != null)
            {
                if (parent is T found) return found;
                parent = VisualTreeHelper.GetParent(parent);
            }
            return null;
        }
    }
}
