/*
 * Renders one clickable app card whose click action comes from a bindable command and whose extra
 * button is supplied from outside. A left mouse release runs AppViewClickedCommand only when it
 * reports it can execute with a null parameter. Entering the card switches to the hand cursor
 * under the same check. Assigning ContextButton moves that element into the placeholder defined in
 * the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace vLauncher.Views;
/// <summary>
/// Interaktionslogik für AppCardView.xaml
/// </summary>
public partial class AppCardView : UserControl
{
    public static readonly DependencyProperty AppViewClickedCommandProperty =
        DependencyProperty.Register(
            "AppViewClickedCommand",
            typeof(ICommand),
            typeof(AppCardView),
            new UIPropertyMetadata(null)
        );
    public ICommand AppViewClickedCommand
    {
        get
        {
            return (ICommand)GetValue(AppViewClickedCommandProperty);
        }
        set
        {
            SetValue(AppViewClickedCommandProperty, value);
        }
    }
    public AppCardView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The parameter shadows the inherited DataContext property, so the assignment needs this. to
    /// reach the property.
    /// </summary>
    public AppCardView(object DataContext)
    {
        InitializeComponent();
        this.DataContext = DataContext;
    }

    private void UserControl_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            // A null command makes the null-conditional yield null, which ?? turns into false, so
            // nothing runs.
            if (AppViewClickedCommand?.CanExecute(null) ?? false)
            {
                AppViewClickedCommand?.Execute(null);
            }
        }
    }
    #region [DependencyProperties]
    public static readonly DependencyProperty ContextButtonProperty =
       DependencyProperty.Register(
           "ContextButton",
           typeof(UIElement),
           typeof(AppCardView),
           new PropertyMetadata(
               null,
               OnContextButtonChanged
               )
       );

    public UIElement ContextButton
    {
        get
        {
            return (UIElement)GetValue(ContextButtonProperty);
        }
        set
        {
            SetValue(ContextButtonProperty, value);
        }
    }
    /// <summary>
    /// Passing null removes the current context element from the placeholder.
    /// </summary>
    private static void OnContextButtonChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        (d as AppCardView).ContextButtonPlaceholder.Child = e.NewValue as UIElement;
    }
    #endregion

    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
        // The hand cursor signals that the card is clickable only when the command can run; with
        // no runnable command the cursor is left as it was.
        if (AppViewClickedCommand?.CanExecute(null) ?? false)
        {
            this.Cursor = Cursors.Hand;
        }
    }
}
