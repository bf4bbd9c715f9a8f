using System;
using System.Runtime.InteropServices;

namespace Torverex.Content.MediaLibrary
{
    /// <summary>
    /// Loads the native video library from a given file, so that later calls into it resolve to
    /// that file.
    /// </summary>
    internal static class NativeLibraryLoader
    {
        /// <summary>Loads the library; false when the file cannot be loaded.</summary>
        public static bool LoadLibraryEnvironment(string path)
        {
            IntPtr handle;
            return NativeLibrary.TryLoad(path, out handle);
        }
    }

    /// <summary>
    /// Adds the folder that holds the native helper libraries (FFmpeg) to the search path.
    /// </summary>
    internal static class LibraryParentPath
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SetDllDirectoryW")]
        private static extern bool SetDllDirectoryNative(string lpPathName);

        /// <summary>
        /// Sets the folder on Windows; elsewhere the system loader paths apply and false is
        /// returned.
        /// </summary>
        public static bool SetDllDirectory(string path)
        {
            return OperatingSystem.IsWindows() && SetDllDirectoryNative(path);
        }
    }
}
