/*
 * A context button that passes its Command dependency property on to an inner button via a change
 * callback and can show a notification bubble; the constructor taking a data context also decides
 * whether that bubble is shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace vLauncher.Views
{
    /// <summary>
    /// Interaction logic for DefaultContextButton.xaml
    /// </summary>
    public partial class DefaultContextButton : UserControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand),
            typeof(DefaultContextButton), new PropertyMetadata(null, CommandChanged));

        public DefaultContextButton()
        {
            InitializeComponent();
        }

        public DefaultContextButton(object DataContext, bool NotificationVisibility = false)
        {
            InitializeComponent();
            this.DataContext = DataContext;
            // The bubble stays hidden unless the caller passes true; Hidden still reserves its
            // layout space, and the parameterless constructor leaves it as the markup sets it.
            if (!NotificationVisibility)
            {
                NotificationBubble.Visibility = Visibility.Hidden;
            }
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        private static void CommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as DefaultContextButton;

            if (e.NewValue is ICommand)
            {
                control.InternalButton.Command = e.NewValue as ICommand;
            }
        }
    }
}
