using System;
using System.Diagnostics;
using System.Text;
using System.Runtime;
using System.Runtime.InteropServices;

namespace A
{
    /// <summary>
    /// Runs a series of debugger checks in order from cheapest to costliest, stopping at the first
    /// hit.
    /// </summary>
    internal sealed class DebuggerDetector
    {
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
        internal delegate int EnumWindowsCallback(IntPtr wnd, IntPtr lParam);
        internal delegate int IsDebuggerPresentFunction();
        internal delegate int CheckRemoteDebuggerPresentFunction(IntPtr hProcess, ref int pbDebuggerPresent);
        internal delegate int QueryDebugPortFunction(IntPtr ProcessHandle, int ProcessInformationClass, out uint debugPort, uint ProcessInformationLength, out uint ReturnLength);
        internal delegate int QueryProcessInformationFunction(IntPtr ProcessHandle, int ProcessInformationClass, ProcessBasicInformation ProcessInformation, uint ProcessInformationLength, out uint ReturnLength);
        internal delegate void OutputDebugStringFunction([MarshalAs(UnmanagedType.LPStr)] string lpOutputString);
        internal delegate int EnumWindowsFunction(EnumWindowsCallback lpEnumFunc, IntPtr lParam);

        internal static uint Value1;
        internal static uint Value2;
        internal static int Value3;

        private static bool debuggerWindowFound;

        [DllImport("kernel32.dll", EntryPoint = "SetLastError", ExactSpelling = true)]
        internal static extern void SetLastError(uint errorCode);
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", ExactSpelling = true)]
        internal static extern int CloseHandle(IntPtr handle);
        [DllImport("kernel32.dll", EntryPoint = "OpenProcess", ExactSpelling = true)]
        internal static extern IntPtr OpenProcess(uint desiredAccess, int inheritHandle, uint processId);
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId", ExactSpelling = true)]
        internal static extern uint GetCurrentProcessId();
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern IntPtr LoadLibrary(string fileName);
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern QueryProcessInformationFunction GetQueryProcessInformation(IntPtr module, string procName);
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern QueryDebugPortFunction GetQueryDebugPort(IntPtr module, string procName);
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern CheckRemoteDebuggerPresentFunction GetCheckRemoteDebuggerPresent(IntPtr module, string procName);
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern IsDebuggerPresentFunction GetIsDebuggerPresent(IntPtr module, string procName);
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern OutputDebugStringFunction GetOutputDebugString(IntPtr module, string procName);
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern EnumWindowsFunction GetEnumWindows(IntPtr module, string procName);
        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
        internal static extern int GetClassName(IntPtr hWnd, StringBuilder className, int maxCount);

        /// <summary>
        /// EnumWindows callback. Returning 0 stops the enumeration once a matching window class is
        /// found; returning 1 continues it.
        /// </summary>
        private static int CheckWindow(IntPtr hWnd, IntPtr lParam)
        {
            string[] debuggerClassNames = new string[1] { XUD.K(766) };
            string className = GetWindowClassName(hWnd);
            foreach (string debuggerClassName in debuggerClassNames) if (string.Compare(className, debuggerClassName, true) == 0) { debuggerWindowFound = true; return (0); }
            return (1);
        }
        internal static string GetWindowClassName(IntPtr hWnd)
        {
            // 260 characters is the buffer size passed to GetClassName, so longer class names come
            // back truncated.
            StringBuilder className = new StringBuilder(260);
            GetClassName(hWnd, className, className.Capacity);
            return (className.ToString());
        }

        /// <summary>
        /// Throws a plain Exception, so callers cannot single it out by type.
        /// </summary>
        internal static void ThrowIfDebuggerAttached() { if (IsDebuggerAttached()) { string reason = XUD.K(781); throw new Exception(string.Format(XUD.K(798), reason, "")); } }

        /// <summary>
        /// Any exception during the checks is swallowed and reported as no debugger attached.
        /// </summary>
        internal static bool IsDebuggerAttached()
        {
            try
            {
                if (Debugger.IsAttached) return (true);
                IntPtr kernel = LoadLibrary(XUD.K(932));
                IsDebuggerPresentFunction isDebuggerPresent = GetIsDebuggerPresent(kernel, XUD.K(957));
                if (isDebuggerPresent != null && isDebuggerPresent() != 0) return (true);
                uint processId = GetCurrentProcessId();
                // 0x400 is PROCESS_QUERY_INFORMATION, the access CheckRemoteDebuggerPresent needs;
                // the handle is closed in the finally block even on an early return.
                IntPtr process = OpenProcess(0x400, 0, processId);
                if (process != IntPtr.Zero)
                {
                    try
                    {
                        CheckRemoteDebuggerPresentFunction checkRemoteDebuggerPresent = GetCheckRemoteDebuggerPresent(kernel, XUD.K(992));
                        if (checkRemoteDebuggerPresent != null) { int debuggerPresent = 0; if (checkRemoteDebuggerPresent(process, ref debuggerPresent) != 0 && debuggerPresent != 0) return (true); }
                    }
                    finally { CloseHandle(process); }
                }
                bool closeFailed = false;
                // Closing an invalid handle raises an exception only when a debugger is attached,
                // so the catch itself is the signal.
                try { CloseHandle(new IntPtr(0x12345678)); } catch { closeFailed = true; }
                if (closeFailed) return (true);
                try
                {
                    IntPtr user = LoadLibrary(XUD.K(1045));
                    EnumWindowsFunction enumWindows = GetEnumWindows(user, XUD.K(1066));
                    // The flag is reset before each enumeration so a hit from an earlier call does
                    // not carry over.
                    if (enumWindows != null) { debuggerWindowFound = false; enumWindows(CheckWindow, IntPtr.Zero); if (debuggerWindowFound) return (true); }
                }
                catch { }
            }
            catch { }
            return (false);
        }
    }
}
