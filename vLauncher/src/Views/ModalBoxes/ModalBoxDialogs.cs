/*
 * Shows modal dialogs inside a ModalBox window: a message box that reports the user's choice, and
 * a settings box that edits and saves proxy settings. Each public method runs its private
 * invocation synchronously on the application dispatcher. The invocation builds the content
 * control and a ModalBoxViewModel with button texts and commands, binds the host's properties to
 * that view model by name, and blocks in ShowDialog. Message results come from the DialogResult
 * set by the close helpers.
 */
using System;
using System.Windows;
using vLauncher.Commands;
using vLauncher.Helpers;
using vLauncher.Services.Interfaces;
using vLauncher.ViewModels;

namespace vLauncher.Views.ModalBoxes;

public static class ModalBoxDialogs
{
	public static ModalBoxResult ShowMessageModalBox(string messageBoxText, string caption,
		ModalBoxButtons buttons, ModalBoxType type, string cancelButtonText = "", string confirmButtonText = "")
	{
		ModalBoxResult result = ModalBoxResult.None;
		// Invoke blocks until the dialog has closed, so result is assigned before it is returned,
		// whichever thread calls this.
		Application.Current.Dispatcher.Invoke(() =>
		{
			result = ShowMessageModalBoxInvocation(
				messageBoxText,
				caption,
				buttons,
				type,
				cancelButtonText,
				confirmButtonText);
		});
		return result;
	}

	private static ModalBoxResult ShowMessageModalBoxInvocation(string messageBoxText, string caption,
		ModalBoxButtons buttons, ModalBoxType type, string cancelButtonText = "", string confirmButtonText = "")
	{
		ModalBox modalBoxHost = new ModalBox();
		modalBoxHost.Body.Margin = new Thickness(1632, 0, 1632, 0);

		MessageModalBox messageModalBoxControl = new MessageModalBox();
		messageModalBoxControl.Titel.Text = caption;
		messageModalBoxControl.Body.Text = messageBoxText;
		modalBoxHost.ModalContent.Child = messageModalBoxControl;

		// A null or empty button text falls back to the default label.
		ModalBoxViewModel modalBoxViewModel = new ModalBoxViewModel
		{
			Type = type,
			CancellationButtonText = !string.IsNullOrEmpty(cancelButtonText) ? cancelButtonText : "Abbrechen",
			ConfirmationButtonText = !string.IsNullOrEmpty(confirmButtonText) ? confirmButtonText : "Bestätigen"
		};

		// Only the commands assigned here are set; any other ModalBoxButtons value assigns neither
		// command.
		switch (buttons)
		{
			case ModalBoxButtons.Yes:
				modalBoxViewModel.CancellationCommand = new Command(() => CloseNegative(modalBoxHost));
				break;
			case ModalBoxButtons.No:
				modalBoxViewModel.ConfirmationCommand = new Command(() => ClosePositive(modalBoxHost));
				break;
			case ModalBoxButtons.YesNo:
				modalBoxViewModel.CancellationCommand = new Command(() => CloseNegative(modalBoxHost));
				modalBoxViewModel.ConfirmationCommand = new Command(() => ClosePositive(modalBoxHost));
				break;
		}

		modalBoxHost.DataContext = modalBoxViewModel;
		// These path strings must match ModalBoxViewModel property names, because the bindings
		// resolve by name against the DataContext set just above.
		modalBoxHost.SetBinding(ModalBox.ConfirmationCommandSource, "ConfirmationCommand");
		modalBoxHost.SetBinding(ModalBox.CancellationCommandSource, "CancellationCommand");
		modalBoxHost.SetBinding(ModalBox.ModalTypeSource, "Type");

		var result = modalBoxHost.ShowDialog();

		// DialogResult true maps to Yes and false to No; closing the window without either helper
		// leaves it null, which maps to None.
		return result.HasValue ? result.Value ? ModalBoxResult.Yes : ModalBoxResult.No : ModalBoxResult.None;
	}

	public static void ShowSettingsModalBox(ISettings settings)
	{
		Application.Current.Dispatcher.Invoke(() => { ShowSettingsModalBoxInvocation(settings); });
	}

	private static void ShowSettingsModalBoxInvocation(ISettings settings)
	{
		SettingsModalBox settingsModalBox = new SettingsModalBox();
		// The controls start from the current settings, so confirming without edits writes the
		// same values back.
		settingsModalBox.UseProxy.IsChecked = settings.UseProxy;
		settingsModalBox.ProxyPort.Text = settings.ProxyPort;
		settingsModalBox.ProxyAdress.Text = settings.ProxyUrl;
		settingsModalBox.ProxyUserName.Text = settings.ProxyUsername;
		settingsModalBox.ProxyPassword.Text = settings.ProxyPassword;

		ModalBox modalBoxHost = new ModalBox();
		modalBoxHost.Body.Margin = new Thickness(1632, 0, 1632, 0);
		modalBoxHost.ModalContent.Child = settingsModalBox;

		ModalBoxViewModel modalBoxViewModel = new ModalBoxViewModel
		{
			Type = ModalBoxType.Info,
			CancellationButtonText = "Abbrechen",
			ConfirmationButtonText = "Übernehmen",
		};

		// Cancelling closes without copying anything back, so settings keep their earlier values.
		modalBoxViewModel.CancellationCommand = new Command(() => modalBoxHost.Close());
		modalBoxViewModel.ConfirmationCommand = new Command(() =>
		{
			settings.ProxyPort = settingsModalBox.ProxyPort.Text;
			settings.ProxyUrl = settingsModalBox.ProxyAdress.Text;
			settings.ProxyUsername = settingsModalBox.ProxyUserName.Text;
			settings.ProxyPassword = settingsModalBox.ProxyPassword.Text;
			// Set last: turning the proxy on applies the fields above.
			// An indeterminate (null) checkbox state is treated as not using a proxy.
			settings.UseProxy = settingsModalBox.UseProxy.IsChecked.GetValueOrDefault();
			// Saving comes after every field, UseProxy included, has been assigned, so the saved
			// settings match what was confirmed.
			settings.SaveToFile();
			modalBoxHost.Close();
		});


		modalBoxHost.DataContext = modalBoxViewModel;
		modalBoxHost.SetBinding(ModalBox.ConfirmationCommandSource, "ConfirmationCommand");
		modalBoxHost.SetBinding(ModalBox.CancellationCommandSource, "CancellationCommand");
		modalBoxHost.SetBinding(ModalBox.ModalTypeSource, "Type");

		modalBoxHost.ShowDialog();
	}

	private static void CloseNegative(Window window)
	{
		// This value becomes the ShowDialog return that ShowMessageModalBoxInvocation maps to No.
		window.DialogResult = false;
		window.Close();
	}

	private static void ClosePositive(Window window)
	{
		// This value becomes the ShowDialog return that ShowMessageModalBoxInvocation maps to Yes.
		window.DialogResult = true;
		window.Close();
	}
}
