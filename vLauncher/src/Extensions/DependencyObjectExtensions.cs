using System.Windows;
using System.Windows.Media;

namespace vLauncher.Extensions;

public static class DependencyObjectExtensions
{
    /// <summary>
    /// Every element of type T below the given one in the visual tree, depth first.
    /// </summary>
    public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T match)
                yield return match;

            foreach (var descendant in child.FindVisualChildren<T>())
                yield return descendant;
        }
    }
}
