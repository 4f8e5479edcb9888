/*
 * Four shared WPF brushes (light grey, green, blue and red), each created once from fixed RGB
 * values and frozen by the helper below.
 */
using System.Windows.Media;

namespace vLauncher.Resources;

public static class TelnoriaColors
{
    public static readonly SolidColorBrush vLightGrey = Frozen(Color.FromRgb(100, 110, 125));
    public static readonly SolidColorBrush vGreen = Frozen(Color.FromRgb(80, 200, 120));
    public static readonly SolidColorBrush vBlue = Frozen(Color.FromRgb(60, 140, 230));
    public static readonly SolidColorBrush vRed = Frozen(Color.FromRgb(220, 70, 70));

    // Frozen brushes can be read from the worker threads that report progress.
    private static SolidColorBrush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        // A frozen brush is read-only, so setting its Color afterwards throws.
        brush.Freeze();
        return brush;
    }
}
