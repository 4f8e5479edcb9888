using System.Windows.Controls;

namespace vLauncher.Views.ModalBoxes;

/// <summary>
/// Title and text of a message box; ModalBoxDialogs fills both.
/// </summary>
public partial class MessageModalBox : UserControl
{
    public MessageModalBox()
    {
        InitializeComponent();
    }
}
