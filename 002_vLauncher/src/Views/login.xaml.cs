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
		public LogIn(LoginPageViewModel viewModel, ISettings settings)
		{
			InitializeComponent();
			// The same class handlers as Library are registered here, so each ModalBox open adds a
			// blur layer in every constructed screen.
			EventManager.RegisterClassHandler(typeof(ModalBox), ModalBox.ModalBoxOpenedEvent,
				new RoutedEventHandler(LoadedModalBox));
			EventManager.RegisterClassHandler(typeof(ModalBox), ModalBox.ModalBoxClosedEvent,
				new RoutedEventHandler(UnloadedModalBox));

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
