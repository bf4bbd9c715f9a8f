using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

// ReSharper disable once CheckNamespace
namespace Torverex.Sympholight.Scripting
{
    /// <summary>
    /// Checks several ways whether a debugger is watching this process. Any hit makes
    /// ThrowIfDebuggerAttached throw.
    /// </summary>
    internal sealed class DebuggerDetector
    {
        [DllImport("kernel32.dll", EntryPoint = "SetLastError", ExactSpelling = true)]
        internal static extern void SetLastError(uint dwErrCode);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", ExactSpelling = true)]
        internal static extern int CloseHandle(IntPtr hObject);

        [DllImport("kernel32.dll", EntryPoint = "OpenProcess", ExactSpelling = true)]
        internal static extern IntPtr OpenProcess(uint dwDesiredAccess, int bInheritHandle, uint dwProcessId);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId", ExactSpelling = true)]
        internal static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr LoadLibrary(string libraryName);

        /// <summary>
        /// GetProcAddress is declared several times, each time returning a different delegate type,
        /// so the marshaller can turn the function pointer into a callable delegate. A null pointer
        /// arrives as a null delegate.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern QueryInformationProcessDelegate GetQueryInformationProcess(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern QueryDebugPortDelegate GetQueryDebugPort(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern CheckRemoteDebuggerPresentDelegate GetCheckRemoteDebuggerPresent(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern DebuggerPresentDelegate GetDebuggerPresent(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern OutputDebugStringDelegate GetOutputDebugString(IntPtr hModule, string procName);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern EnumWindowsDelegate GetEnumWindows(IntPtr hModule, string procName);

        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
        internal static extern int GetClassName(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// The ProcessBasicInformation class is passed by reference because it is a class. Its
        /// sequential layout must match the native structure field by field.
        /// </summary>
        internal delegate int QueryInformationProcessDelegate(
            IntPtr ProcessHandle,
            int ProcessInformationClass,
            ProcessBasicInformation ProcessInformation,
            uint ProcessInformationLength,
            out uint ReturnLength
        );

        /// <summary>
        /// All fields are IntPtr, so the size follows the process bitness.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal sealed class ProcessBasicInformation
        {
            internal IntPtr ExitStatus;
            internal IntPtr PebBaseAddress;
            internal IntPtr AffinityMask;
            internal IntPtr BasePriority;
            internal IntPtr UniqueProcessId;
            internal IntPtr InheritedFromUniqueProcessId;
        }

        internal delegate int QueryDebugPortDelegate(IntPtr ProcessHandle, int ProcessInformationClass, out uint debugPort,
            uint ProcessInformationLength, out uint ReturnLength);

        internal delegate int EnumWindowsProc(IntPtr wnd, IntPtr lParam);

        internal delegate int CheckRemoteDebuggerPresentDelegate(IntPtr hProcess, ref int pbDebuggerPresent);

        internal delegate int DebuggerPresentDelegate();

        internal delegate int EnumWindowsDelegate(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        internal delegate void OutputDebugStringDelegate([MarshalAs(UnmanagedType.LPStr)] string lpOutputString);

        /// <summary>
        /// Static and shared. Set by EnumWindowsCallback during a single enumeration, and reset
        /// before each one.
        /// </summary>
        private static bool windowFound = false;

        /// <summary>
        /// Returning 0 stops the window enumeration early. Returning 1 moves on to the next window.
        /// </summary>
        private static int EnumWindowsCallback(IntPtr hWnd, IntPtr lParam)
        {
            string[] classNames = new string[] { "OLLYDBG" };
            string className = GetWindowClassName(hWnd);
            foreach (string name in classNames)
            {
                // Case-insensitive comparison of the window class name.
                if (string.Compare(className, name, true) == 0)
                {
                    windowFound = true;
                    return 0;
                }
            }

            return 1;
        }

        internal static string GetWindowClassName(IntPtr hWnd)
        {
            // A buffer of 260 characters. Longer class names are cut off by GetClassName.
            var className = new StringBuilder(260);
            GetClassName(hWnd, className, className.Capacity);
            return className.ToString();
        }

        /// <summary>
        /// Detects the debugger.
        /// </summary>
        internal static void ThrowIfDebuggerAttached()
        {
            // Throws a plain Exception, so callers cannot catch a specific type for this case.
            bool attached = IsDebuggerAttached();
            if (attached)
            {
                string message = "Don't try to debug me.";

                throw new Exception(string.Format("{0}{1}", message, ""));
            }
        }

        /// <summary>
        /// Returns true on the first check that fires. Later checks run only if the earlier ones
        /// found nothing.
        /// </summary>
        internal static bool IsDebuggerAttached()
        {
            try
            {
                // Check to see if the debugger is already attached
                if (Debugger.IsAttached)
                    return true;
                // The result is not checked. A zero handle makes the lookups below return null
                // delegates, which are then skipped.
                IntPtr kernel32 = LoadLibrary("kernel32.dll");
                DebuggerPresentDelegate debuggerPresent = GetDebuggerPresent(kernel32, "CheckRemoteDebuggerPresent");
                if (debuggerPresent != null && debuggerPresent() != 0)
                    return true;
                // If the handle cannot be opened, the remote-debugger check is skipped.
                var processHandle = OpenProcess(1024, 0, GetCurrentProcessId());
                if (processHandle != IntPtr.Zero)
                {
                    try
                    {
                        var checkRemoteDebugger = GetCheckRemoteDebuggerPresent(kernel32, "CheckRemoteDebuggerPresent");
                        if (checkRemoteDebugger != null)
                        {
                            int bDebuggerPresent = 0;
                            if (checkRemoteDebugger(processHandle, ref bDebuggerPresent) != 0 && bDebuggerPresent != 0)
                                return true;
                        }
                    }
                    finally
                    {
                        // The handle is closed in finally, so it is released even on the early
                        // return true.
                        CloseHandle(processHandle);
                    }
                }

                // Counts a managed exception from closing a made-up handle as a sign of a
                // debugger. Without a debugger, the call just returns.
                bool invalidHandleRaised = false;
                try
                {
                    CloseHandle(new IntPtr(0x12345678));
                }
                catch
                {
                    invalidHandleRaised = true;
                }

                if (invalidHandleRaised)
                    return true;
                // Failures in the window scan are swallowed, so they cannot mask an earlier result
                // or raise an error.
                try
                {
                    var user32 = LoadLibrary("USER32.DLL");
                    var enumWindows = GetEnumWindows(user32, "EnumWindows");
                    if (enumWindows != null)
                    {
                        // Reset before the scan so that a hit from an earlier call is not reported
                        // again.
                        windowFound = false;
                        enumWindows(new EnumWindowsProc(EnumWindowsCallback), IntPtr.Zero);
                        if (windowFound)
                            return true;
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }

            // Reached when every check came up empty, or when any step threw. Errors therefore
            // count as "no debugger".
            return false;
        }
    }
}
