using System.Windows.Controls;

namespace vLauncher.Views.ModalBoxes;

/// <summary>
/// Proxy settings form; ModalBoxDialogs reads and writes the fields directly.
/// </summary>
public partial class SettingsModalBox : UserControl
{
    public SettingsModalBox()
    {
        InitializeComponent();
    }
}
