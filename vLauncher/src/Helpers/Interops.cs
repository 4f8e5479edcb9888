/*
 * Imports user32's SetForegroundWindow, which brings the window with the given handle to the
 * front.
 */
using System.Runtime.InteropServices;

namespace vLauncher.Helpers;

internal static class Interops
{
    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetForegroundWindow(IntPtr hWnd);
}
