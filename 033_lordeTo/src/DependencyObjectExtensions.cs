/*
 * Extension methods that search the WPF visual tree, either down through descendants for the first
 * match by type and/or element name, or up through parents from a starting element. Downward
 * searches are depth-first in child index order, so the first match in that order wins. Upward
 * searches test the starting element itself before its parents.
 */
using System.Windows;
using System.Windows.Media;

namespace lordeTo
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Depth-first, pre-order: a child is tested before its own subtree, so a matching child
        /// beats any matching descendant beneath it. An empty or null name matches any T, but a T
        /// that is not a FrameworkElement can never match a non-empty name.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent, string childName = "") where T : DependencyObject
        {
            if (parent == null)
                return null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t)
                {
                    if (string.IsNullOrEmpty(childName) || (child is FrameworkElement childElement && childElement.Name == childName))
                        return t;
                }

                T childFound = FindVisualChild<T>(child, childName);
                if (childFound != null)
                    return childFound;
            }

            return null;
        }

        /// <summary>
        /// Returns the starting object itself when it is already a T, and returns null once the
        /// walk passes the root.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject current) where T : DependencyObject
        {
            while (current != null)
            {
                if (current is T parent)
                    return parent;

                current = VisualTreeHelper.GetParent(current);
            }

            return null;
        }

        /// <summary>
        /// Only FrameworkElement children are tested or descended into, so a subtree under any
        /// other visual is skipped entirely.
        /// </summary>
        public static FrameworkElement FindVisualChildByName(this DependencyObject root, string name)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(root);

            for (int i = 0; i < childrenCount; i++)
            {
                if (VisualTreeHelper.GetChild(root, i) is FrameworkElement element)
                {
                    if (element.Name == name)
                        return element;

                    FrameworkElement childFound = FindVisualChildByName(element, name);
                    if (childFound != null)
                        return childFound;
                }
            }

            return null;
        }

        /// <summary>
        /// Like FindVisualParent, this tests the starting element first, so an element whose own
        /// Name equals parentName returns itself.
        /// </summary>
        public static DependencyObject FindVisualParentByName(this DependencyObject current, string parentName)
        {
            while (current != null)
            {
                if (current is FrameworkElement element && element.Name == parentName)
                    return element;

                current = VisualTreeHelper.GetParent(current);
            }

            return null;
        }
    }
}
