using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Velvenor.NetCim6.OsdHandler.Behavior
{
    /// <summary>
    /// Walks the visual tree below an element, depth first.
    /// </summary>
    internal static class VisualTreeExtensions
    {
        public static IEnumerable<DependencyObject> GetVisualDescendants(this DependencyObject element)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                yield return child;

                foreach (DependencyObject descendant in child.GetVisualDescendants())
                {
                    yield return descendant;
                }
            }
        }

        public static IEnumerable<T> GetVisualDescendants<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.GetVisualDescendants().OfType<T>();
        }
    }
}
