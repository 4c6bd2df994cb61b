using System.Windows;
using System.Windows.Media;

namespace MELVOLIN.Welraren.Utils
{
    public static class VisualExtensions
    {
        /// <summary>
        /// Depth-first search. With an empty name, the first descendant of type T wins; otherwise
        /// it must also be a FrameworkElement with that Name. Returns null when none matches or the
        /// parent is null.
        /// </summary>
        public static T FindChild<T>(this Visual parent, string childName) where T : Visual
        {
            if (parent == null)
                return null;

            T foundChild = null;

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                // A child that is not a Visual becomes null here and is passed on to the recursive
                // call, which returns null for it.
                var child = VisualTreeHelper.GetChild(parent, i) as Visual;
                var childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);
                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null) break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    var frameworkElement = child as FrameworkElement;
                    // If the child's name is set for search
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the request name
                        foundChild = (T)child;
                        break;
                    }
                    else
                    {
                        // recursively drill down the tree
                        foundChild = FindChild<T>(child, childName);
                        // If the child is found, break so we do not overwrite the found child. 
                        if (foundChild != null) break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }
    }
}
