/*
 * A pop-up info panel that passes three bindable values down to its own buttons. A flag chooses
 * the notification visibility on the update button, and two commands become the commands of the
 * update and about buttons. A static reference holds the most recently loaded instance, so the
 * window-wide mouse handler can collapse it when a press lands outside it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using vLauncher.Extensions;
using vLauncher.Helpers;

namespace vLauncher.Views
{
	public partial class LauncherInfo : UserControl
	{
		public static readonly DependencyProperty NotificationBubbleVisibleProperty =
			DependencyProperty.Register(
				nameof(NotificationBubbleVisible),
				typeof(bool),
				typeof(LauncherInfo),
				new PropertyMetadata(default(bool), OnNotificationVisibilityChanged));

		public static readonly DependencyProperty UpdateCommandProperty =
			DependencyProperty.Register(
				nameof(UpdateCommand),
				typeof(ICommand),
				typeof(LauncherInfo),
				new PropertyMetadata(null, OnUpdateCommandChanged));

		public static readonly DependencyProperty AboutCommandProperty =
			DependencyProperty.Register(
				nameof(AboutCommand),
				typeof(ICommand),
				typeof(LauncherInfo),
				new PropertyMetadata(null, OnAboutCommandChanged));

		private LogoElement _logo;
		private static LauncherInfo _shown;

		static LauncherInfo()
		{
			// This class handler fires for a mouse press anywhere in any Window, so a press
			// outside this control collapses it. Class handlers cannot be removed, so it is
			// registered once and reaches only the panel on show.
			EventManager.RegisterClassHandler(typeof(Window), PreviewMouseDownEvent,
				new MouseButtonEventHandler((sender, e) => _shown?.OnPreviewMouseDownEvent(sender, e)));
		}

		public LauncherInfo()
		{
			InitializeComponent();
			// The change callback does not run for the default false, so the update button's
			// notification visibility starts as Hidden here; after the first change it is only
			// ever Visible or Collapsed.
			UpdateButton.SetValue(NotificationVisibilityDependencyExtension.NotificationVisibilityProperty, Visibility.Hidden);
			Loaded += (sender, args) => _shown = this;
			// Only the instance that still holds the reference clears it, so an older panel
			// unloading after a newer one has loaded leaves the newer one reachable.
			Unloaded += (sender, args) => { if (_shown == this) _shown = null; };
		}

		private void OnPreviewMouseDownEvent(object sender, MouseButtonEventArgs e)
		{
			// The panel only hides itself here; the library's logo click is what makes it visible
			// again.
			if (!IsMouseOver)
				Visibility = Visibility.Collapsed;
		}

		public bool NotificationBubbleVisible
		{
			get => (bool)GetValue(NotificationBubbleVisibleProperty);
			set => SetValue(NotificationBubbleVisibleProperty, value);
		}

		private static void OnNotificationVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var view = d as LauncherInfo;
			if ((bool)e.NewValue)
				view.UpdateButton.SetValue(NotificationVisibilityDependencyExtension.NotificationVisibilityProperty, Visibility.Visible);
			else
				view.UpdateButton.SetValue(NotificationVisibilityDependencyExtension.NotificationVisibilityProperty, Visibility.Collapsed);
		}

		public ICommand UpdateCommand
		{
			get => (ICommand)GetValue(UpdateCommandProperty);
			set => SetValue(UpdateCommandProperty, value);
		}

		private static void OnUpdateCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var view = d as LauncherInfo;
			// The new value, null included, is copied straight onto the button, so clearing this
			// property also clears the button's command.
			view.UpdateButton.SetValue(ButtonBase.CommandProperty, e.NewValue);
		}

		public ICommand AboutCommand
		{
			get => (ICommand)GetValue(AboutCommandProperty);
			set => SetValue(AboutCommandProperty, value);
		}

		private static void OnAboutCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var view = d as LauncherInfo;
			view.AboutButton.SetValue(ButtonBase.CommandProperty, e.NewValue);
		}

		/// <summary>
		/// Keeps the first LogoElement found under the main window, or null when there is none.
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e) =>
			_logo = Application.Current.MainWindow.FindVisualChildren<LogoElement>().FirstOrDefault();
	}
}
