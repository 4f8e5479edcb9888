/*
 * Holds the state a modal box binds to: its confirmation and cancellation commands, its type and
 * the text of both buttons. Each property setter compares the new value with the stored one. Only
 * on a difference does it store the value and call RaisePropertyChanged with the property's name,
 * so listeners are told about real changes only.
 */
using System.ComponentModel;

using vLauncher.Commands;
using vLauncher.Helpers;

namespace vLauncher.ViewModels
{
    internal class ModalBoxViewModel : INotifyPropertyChanged
    {
        #region -- Events --

        public event PropertyChangedEventHandler? PropertyChanged;

        #endregion

        #region -- Props --

        /// <summary>
        /// Both commands are nullable and start unset. Bound buttons therefore see null until a
        /// caller assigns a command.
        /// </summary>
        private Command? _confirmationCommand;
        private Command? _cancellationCommand;
        private ModalBoxType _type;
        /// <summary>
        /// The null! initializers only silence nullable warnings. Both texts actually read as null
        /// until set, so the first non-null assignment always raises a notification.
        /// </summary>
        private string _cancellationButtonText = null!;
        private string _confirmationButtonText = null!;

        public Command? ConfirmationCommand
        {
            get => _confirmationCommand;

            set
            {
                if (_confirmationCommand != value)
                {
                    _confirmationCommand = value;
                    RaisePropertyChanged(nameof(ConfirmationCommand));
                }
            }
        }

        public Command? CancellationCommand
        {
            get => _cancellationCommand;

            set
            {
                if (_cancellationCommand != value)
                {
                    _cancellationCommand = value;
                    RaisePropertyChanged(nameof(CancellationCommand));
                }
            }
        }

        public ModalBoxType Type
        {
            get => _type;

            set
            {
                if (_type != value)
                {
                    _type = value;
                    RaisePropertyChanged(nameof(Type));
                }
            }
        }

        public string CancellationButtonText
        {
            get => _cancellationButtonText;

            set
            {
                // String inequality compares contents, so assigning an equal string held in a
                // different instance raises no event.
                if (_cancellationButtonText != value)
                {
                    _cancellationButtonText = value;
                    RaisePropertyChanged(nameof(CancellationButtonText));
                }
            }
        }

        public string ConfirmationButtonText
        {
            get => _confirmationButtonText;

            set
            {
                if (_confirmationButtonText != value)
                {
                    _confirmationButtonText = value;
                    RaisePropertyChanged(nameof(ConfirmationButtonText));
                }
            }
        }

        #endregion

        #region -- Methods --

        /// <summary>
        /// The ?. makes raising a no-op when nothing has subscribed. Otherwise, handlers run
        /// synchronously inside the setter that called this.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        #endregion
    }
}
