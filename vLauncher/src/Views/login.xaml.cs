using BlurryControls.Controls;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using vLauncher.Services.Interfaces;
using vLauncher.ViewModels;
using vLauncher.Views.ModalBoxes;

namespace vLauncher.Views
{
	public partial class LogIn : UserControl
	{
		private static LogIn _shown;

		static LogIn()
		{
			// The same class handlers as Library. Class handlers cannot be removed, so they are
			// registered once and reach only the screen on show, which adds a blur layer.
			EventManager.RegisterClassHandler(typeof(ModalBox), ModalBox.ModalBoxOpenedEvent,
				new RoutedEventHandler((sender, e) => _shown?.LoadedModalBox(sender, e)));
			EventManager.RegisterClassHandler(typeof(ModalBox), ModalBox.ModalBoxClosedEvent,
				new RoutedEventHandler((sender, e) => _shown?.UnloadedModalBox(sender, e)));
		}

		public LogIn(LoginPageViewModel viewModel, ISettings settings)
		{
			InitializeComponent();
			// Before the sign-in below starts, so its dialogs already blur this screen.
			Loaded += (sender, args) => _shown = this;
			Unloaded += (sender, args) => { if (_shown == this) _shown = null; };

			DataContext = viewModel;
			// Sign-in starts once the screen is shown, so its dialogs have a window to sit over.
			Loaded += (sender, args) => viewModel.InitializeCommand.Execute(null);
			// The sign-in happens in the system browser; the view model publishes the address.
			viewModel.PropertyChanged += (sender, args) =>
			{
				if (args.PropertyName == nameof(LoginPageViewModel.AuthorizationUrl) && viewModel.AuthorizationUrl is { } uri)
					Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
			};
			SettingsButton.Click += (sender, args) => ModalBoxDialogs.ShowSettingsModalBox(settings);
		}

		private void LoadedModalBox(object sender, RoutedEventArgs e)
		{
			Dispatcher.Invoke(() =>
			{
				BlurLayerGrid.Children.Add(new BlurryUserControl
				{
					BlurRadius = 16,
					Magnification = 0.0,
					BlurContainer = LowerLayoutGrid
				});
			});
		}

		private void UnloadedModalBox(object sender, RoutedEventArgs e)
		{
			// Layers are removed oldest first, one per close, and the count check keeps a close
			// without a matching open from throwing.
			if (BlurLayerGrid.Children.Count > 0)
			{
				Dispatcher.Invoke(() => { BlurLayerGrid.Children.RemoveAt(0); });
			}
		}
	}
}
