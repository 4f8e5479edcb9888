/*
 * Hosts a single card view that is handed in through CardViewElement and moved into the
 * ViewPlaceholder panel from the XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Serilog;
using vLauncher.ViewModels;

namespace vLauncher.Views;
/// <summary>
/// Interaktionslogik für AppView.xaml
/// </summary>
public partial class AppView : UserControl
{
    public static readonly DependencyProperty CardViewElementProperty =
       DependencyProperty.Register(
           "CardViewElement",
           typeof(UserControl),
           typeof(AppView),
           new PropertyMetadata(
               null,
               OnCardViewElementChanged
               )
       );

    public AppView()
    {
        InitializeComponent();
    }
    public UserControl CardViewElement
    {
        get
        {
            return (UserControl)GetValue(CardViewElementProperty);
        }
        set
        {
            SetValue(CardViewElementProperty, value);
        }
    }

    private static void OnCardViewElementChanged(
        DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var control = d as AppView;
        // A null value does not match, so the current card stays shown.
        if (e.NewValue is UserControl userControl)
        {
            if(control.ViewPlaceholder.Children.Count > 0)
            {
                control.ViewPlaceholder.Children.Clear();
            }
            // A WPF element can have only one logical parent, so the card is first detached by
            // clearing every child of the Grid that holds it; otherwise Add would throw. Any
            // exception is logged and the placeholder stays empty.
            try
            {
                (userControl.Parent as Grid)?.Children.Clear();
                control.ViewPlaceholder.Children.Add(userControl);
            }
            catch(Exception exception)
            {
                Log.Error(exception.Message, exception);
            }
        }
    }
}
