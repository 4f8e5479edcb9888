/*
 * Finds the process that started a given process. It reads the basic information block from
 * ntdll's NtQueryInformationProcess and looks up the process whose id sits in
 * InheritedFromUniqueProcessId.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace vLauncher.Extensions;

public static class ProcessExtensions
{
    /// <summary>
    /// Sequential and made only of pointer-sized fields, so Marshal.SizeOf of it is the length
    /// handed to the native call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct ProcessBasicInformation
    {
        public IntPtr ExitStatus;
        public IntPtr PebBaseAddress;
        public IntPtr AffinityMask;
        public IntPtr BasePriority;
        public IntPtr UniqueProcessId;
        public IntPtr InheritedFromUniqueProcessId;
    }

    [DllImport("ntdll.dll")]
    private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
        ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);

    /// <summary>
    /// The process that started this one, or null when it has ended or cannot be read.
    /// </summary>
    public static Process? Parent(this Process process)
    {
        var information = new ProcessBasicInformation();
        // Class 0 asks for the basic information; any nonzero status is a failure and gives null.
        if (NtQueryInformationProcess(process.Handle, 0, ref information, Marshal.SizeOf(information), out _) != 0)
            return null;

        try
        {
            // GetProcessById throws ArgumentException when no process with that id runs, as when
            // the parent has ended; that gives null.
            return Process.GetProcessById(information.InheritedFromUniqueProcessId.ToInt32());
        }
        catch (ArgumentException)
        {
            return null;
        }
    }
}
