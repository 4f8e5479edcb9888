/*
 * A spinning ring drawn as a single arc whose two ends take turns chasing each other around a
 * circle. An endless animation drives the angle from 0 to 2π, and each change moves one end of the
 * arc to the matching point on the circle. Which end moves swaps every time the angle wraps back
 * to zero.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace vLauncher.Views
{
  public partial class LoadingElement : UserControl
  {
    public static readonly DependencyProperty RingAngleProperty = DependencyProperty.Register(
      nameof(RingAngle),
      typeof(double),
      typeof(LoadingElement),
      new PropertyMetadata(defaultValue: 0.0, OnRingAngleChanged)
    );

    private bool moveEndPoint = true;
    private double lastValue;

    public double RingAngle
    {
      get => (double)GetValue(RingAngleProperty);
      set => SetValue(RingAngleProperty, value);
    }

    private static void OnRingAngleChanged(
      DependencyObject d,
      DependencyPropertyChangedEventArgs e
    )
    {
      var view = d as LoadingElement;
      var value = (double)e.NewValue;
      var radius = view.Width / 2;
      // Less the stroke thickness, so the moving point runs along the middle of the stroke.
      var lineCenter = (view.Width - view.CirclePath.StrokeThickness) / 2;

      // Both lines reduce to x = r + sin(angle)·c and y = r − cos(angle)·c, so angle 0 is the top
      // and the point runs clockwise; with r = 100 and c = 95, angle π/2 gives (195, 100).
      var y = -Math.Sin(value + (Math.PI / 2)) * lineCenter + radius;
      var x = Math.Cos(value - (Math.PI / 2)) * lineCenter + radius;

      var newPos = new Point(x, y);
      // A value smaller than the last one means the animation restarted at 0, so the moving end is
      // parked at the top to close its lap before the other end starts moving.
      if (view.lastValue > value)
      {
        if (view.moveEndPoint)
          view.ArcEnd.Point = new Point(radius, radius - lineCenter);
        else
          view.PathStart.StartPoint = new Point(radius, radius - lineCenter);
        view.moveEndPoint = !view.moveEndPoint;
      }
      if (view.moveEndPoint)
        view.ArcEnd.Point = newPos;
      else
        view.PathStart.StartPoint = newPos;
      // The arc must take the long way round when the growing end has passed half a turn, or when
      // the chasing start has not yet reached half a turn.
      view.ArcEnd.IsLargeArc =
        (view.moveEndPoint && value > Math.PI)
        || (!view.moveEndPoint && value < Math.PI);
      view.lastValue = value;
    }

    public LoadingElement()
    {
      InitializeComponent();

      // Sized from the screen width with integer division: a 1920-pixel screen gives 1920 × 440 /
      // 3840 = 220.
      Width = (int)SystemParameters.PrimaryScreenWidth * 440 / 3840;
      Height = Width;

      var thickness = CirclePath.StrokeThickness / 2;
      var start = new Point(Width / 2, thickness);
      PathStart.StartPoint = start;
      ArcEnd.Point = start;
      ArcEnd.Size = new Size((Width / 2d) - thickness, (Height / 2d) - thickness);

      var animation = new DoubleAnimation
      {
        RepeatBehavior = RepeatBehavior.Forever,
        From = 0,
        To = 2 * Math.PI,
        Duration = TimeSpan.FromSeconds(3),
        EasingFunction = new CircleEase { EasingMode = EasingMode.EaseInOut }
      };

      BeginAnimation(RingAngleProperty, animation);
    }
  }
}
