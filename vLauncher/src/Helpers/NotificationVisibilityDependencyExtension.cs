using System.Windows;

namespace vLauncher.Helpers;

/// <summary>
/// Attached property that tells a button's template whether to show its notification badge.
/// </summary>
public static class NotificationVisibilityDependencyExtension
{
    public static readonly DependencyProperty NotificationVisibilityProperty =
        DependencyProperty.RegisterAttached("NotificationVisibility", typeof(Visibility),
            typeof(NotificationVisibilityDependencyExtension), new PropertyMetadata(Visibility.Hidden));

    public static Visibility GetNotificationVisibility(DependencyObject element) =>
        (Visibility)element.GetValue(NotificationVisibilityProperty);

    public static void SetNotificationVisibility(DependencyObject element, Visibility value) =>
        element.SetValue(NotificationVisibilityProperty, value);
}
