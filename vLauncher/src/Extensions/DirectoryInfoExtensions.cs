using System.IO;

namespace vLauncher.Extensions;

public static class DirectoryInfoExtensions
{
    /// <summary>
    /// Deletes the folder with everything in it, read-only files included (a Subversion working
    /// copy keeps its .svn files read-only). A missing folder is left as it is.
    /// </summary>
    public static void ForceDelete(this DirectoryInfo directory)
    {
        if (!directory.Exists)
            return;

        foreach (var file in directory.EnumerateFiles("*", SearchOption.AllDirectories))
            file.Attributes = FileAttributes.Normal;

        directory.Delete(true);
    }

    /// <summary>
    /// Size of all files below the folder, in bytes.
    /// </summary>
    public static long DirSize(this DirectoryInfo directory) =>
        directory.EnumerateFiles("*", SearchOption.AllDirectories).Sum(file => file.Length);
}
