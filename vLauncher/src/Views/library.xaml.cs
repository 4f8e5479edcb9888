using BlurryControls.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using vLauncher.ViewModels;
using vLauncher.Views.ModalBoxes;

namespace vLauncher.Views
{
	public partial class Library : UserControl
	{
		/// <summary>
		/// A bubbling event raised from Loaded, so any ancestor can react once this screen is in
		/// the tree.
		/// </summary>
		public static readonly RoutedEvent LibraryLoadedEvent = EventManager.RegisterRoutedEvent(
			nameof(LibraryLoaded), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Library));

		public event RoutedEventHandler LibraryLoaded
		{
			add => AddHandler(LibraryLoadedEvent, value);
			remove => RemoveHandler(LibraryLoadedEvent, value);
		}

		public static readonly DependencyProperty BackgroundPathProperty =
			DependencyProperty.Register(nameof(BackgroundPath), typeof(string), typeof(Library),
				new PropertyMetadata(null, OnBackgroundPathPropertyChanged));

		public string BackgroundPath
		{
			get => (string)GetValue(BackgroundPathProperty);
			set => SetValue(BackgroundPathProperty, value);
		}

		private static void OnBackgroundPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var view = d as Library;
			var backgroundPath = e.NewValue as string;

			// Null or empty clears the background instead of building a URI.
			if (string.IsNullOrEmpty(backgroundPath))
			{
				view.LowerLayoutGrid.Background = null;
				return;
			}

			// The path must be an absolute URI, or the Uri constructor throws.
			var bitmap = new BitmapImage(new Uri(backgroundPath, UriKind.Absolute));
			view.LowerLayoutGrid.Background = new ImageBrush(bitmap);
		}

		private static Library _shown;

		static Library()
		{
			// Class handlers run for every ModalBox anywhere, not only those inside this screen.
			// They cannot be removed, so they are registered once and reach only the screen on show.
			EventManager.RegisterClassHandler(typeof(ModalBox), ModalBox.ModalBoxOpenedEvent,
				new RoutedEventHandler((sender, e) => _shown?.LoadedModalBox(sender, e)));
			EventManager.RegisterClassHandler(typeof(ModalBox), ModalBox.ModalBoxClosedEvent,
				new RoutedEventHandler((sender, e) => _shown?.UnloadedModalBox(sender, e)));
		}

		public Library()
		{
			InitializeComponent();
			Loaded += (sender, args) => _shown = this;
			Unloaded += (sender, args) => { if (_shown == this) _shown = null; };

			Loaded += (sender, args) => RaiseEvent(new RoutedEventArgs(LibraryLoadedEvent));
		}

		public Library(LibraryViewModel viewModel) : this()
		{
			DataContext = viewModel;
			// Bound here: XAML cannot set a property of this class on its own root element.
			SetBinding(BackgroundPathProperty, nameof(LibraryViewModel.BackgroundImagePath));
			// The event may come from a worker thread, so the spinner is hidden via the dispatcher.
			viewModel.LibraryViewModelReady += (sender, args) =>
				Dispatcher.Invoke(() => LoadingElement.Visibility = Visibility.Collapsed);
			// Loading starts only now that the ready event has a listener.
			_ = viewModel.AppGrid.LoadApplicationsAsync();
		}

		private void LoadedModalBox(object sender, RoutedEventArgs e) {
			Dispatcher.Invoke(() =>
			{
				// Each open adds one blur layer over LowerLayoutGrid, so nested boxes stack
				// layers.
				BlurLayerGrid.Children.Add(new BlurryUserControl
				{
					BlurRadius = 16,
					Magnification = 0.0,
					BlurContainer = LowerLayoutGrid
				});
			});
		}

		private void UnloadedModalBox(object sender, RoutedEventArgs e) {
			// The count check keeps a close without a matching open from throwing.
			if (BlurLayerGrid.Children.Count > 0)
			{
				// Removes the oldest layer, one per close.
				Dispatcher.Invoke(() => { BlurLayerGrid.Children.RemoveAt(0); });
			}
		}

		private void Logo_Loaded(object sender, RoutedEventArgs e)
		{
		}

		private void ProfileButton_Click(object sender, RoutedEventArgs e) => ProfilePanel.Visibility = Visibility.Visible;

		private void Logo_Click(object sender, RoutedEventArgs e) => LauncherInfoPanel.Visibility = Visibility.Visible;
	}
}
