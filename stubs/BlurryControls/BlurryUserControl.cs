// A small stand-in for a blur control library that is not available as a package.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace BlurryControls.Controls;

/// <summary>
/// Shows BlurContainer blurred: a rectangle painted with a live VisualBrush of it.
/// </summary>
public class BlurryUserControl : UserControl
{
    public static readonly DependencyProperty BlurRadiusProperty =
        DependencyProperty.Register(nameof(BlurRadius), typeof(double), typeof(BlurryUserControl),
            new PropertyMetadata(10.0, OnBlurRadiusChanged));

    public static readonly DependencyProperty MagnificationProperty =
        DependencyProperty.Register(nameof(Magnification), typeof(double), typeof(BlurryUserControl),
            new PropertyMetadata(0.0, OnBrushChanged));

    public static readonly DependencyProperty BlurContainerProperty =
        DependencyProperty.Register(nameof(BlurContainer), typeof(UIElement), typeof(BlurryUserControl),
            new PropertyMetadata(null, OnBrushChanged));

    private readonly Rectangle _surface = new();
    private readonly BlurEffect _blur = new();

    public BlurryUserControl()
    {
        _blur.Radius = BlurRadius;
        _surface.Effect = _blur;
        // The overlay only shows; clicks fall through to what lies beneath.
        IsHitTestVisible = false;
        ClipToBounds = true;
        Content = _surface;
    }

    public double BlurRadius
    {
        get => (double)GetValue(BlurRadiusProperty);
        set => SetValue(BlurRadiusProperty, value);
    }

    public double Magnification
    {
        get => (double)GetValue(MagnificationProperty);
        set => SetValue(MagnificationProperty, value);
    }

    public UIElement BlurContainer
    {
        get => (UIElement)GetValue(BlurContainerProperty);
        set => SetValue(BlurContainerProperty, value);
    }

    private static void OnBlurRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((BlurryUserControl)d)._blur.Radius = (double)e.NewValue;

    private static void OnBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) =>
        ((BlurryUserControl)d).UpdateBrush();

    private void UpdateBrush()
    {
        if (BlurContainer is null)
        {
            _surface.Fill = null;
            return;
        }

        var brush = new VisualBrush(BlurContainer) { Stretch = Stretch.UniformToFill };
        // Magnification enlarges the picture around its centre; 0 leaves it unscaled.
        if (Magnification > 0)
        {
            var scale = 1 + Magnification;
            brush.RelativeTransform = new ScaleTransform(scale, scale, 0.5, 0.5);
        }
        _surface.Fill = brush;
    }
}
