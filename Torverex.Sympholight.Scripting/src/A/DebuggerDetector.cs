/*
 * Reports whether a debugger is attached to the current process by running several checks in a
 * fixed order and stopping at the first one that finds a debugger. The checks are: the managed
 * Debugger.IsAttached flag, a native function bound to the IsDebuggerPresent delegate, a
 * remote-debugger query on a handle to this process, a CloseHandle call that throws, and a scan of
 * top-level window class names. The native functions are reached through LoadLibrary plus
 * GetProcAddress imports typed as delegates. ThrowIfDebuggerAttached turns a positive result into
 * an exception. The window scan returns its answer through a static flag that the callback sets.
 */
namespace A
{
    using System;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Text;
    
    internal sealed class DebuggerDetector
    {
        /// <summary>
        /// Static because the native enumeration callback has no object to write to;
        /// IsDebuggerAttached resets it before enumerating and reads it afterwards, and concurrent
        /// checks share this one value.
        /// </summary>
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
        
        /// <summary>
        /// Every GetProcAddress import shares one entry point and differs only in the delegate type
        /// it returns, so the marshaller hands back the native function as that delegate; callers
        /// test each delegate for null before invoking it.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern QueryProcessBasicInformation GetQueryProcessBasicInformation(IntPtr module, string procName);
        
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern QueryProcessDebugPort GetQueryProcessDebugPort(IntPtr module, string procName);
        
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern CheckRemoteDebuggerPresent GetCheckRemoteDebuggerPresent(IntPtr module, string procName);
        
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern IsDebuggerPresent GetIsDebuggerPresent(IntPtr module, string procName);
        
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern OutputDebugString GetOutputDebugString(IntPtr module, string procName);
        
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        internal static extern EnumWindows GetEnumWindows(IntPtr module, string procName);
        
        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)]
        internal static extern int GetClassName(IntPtr window, StringBuilder className, int maxCount);
        
        /// <summary>
        /// Follows the EnumWindows callback contract: returning 1 continues to the next window, and
        /// returning 0 stops enumeration once a window's class name matches a listed name, compared
        /// case-insensitively, after the shared flag has been set.
        /// </summary>
        private static int EnumWindowsCallback(IntPtr window, IntPtr parameter)
        {
            string[] debuggerClassNames;
            string className;
            // A single name today; adding entries here widens the match without changing the loop.
            string[] names = new string[1];
            names[0] = HOM.K(6572);
            debuggerClassNames = names;
            className = DebuggerDetector.GetWindowClassName(window);
            foreach (string debuggerClassName in debuggerClassNames)
            {
                if ((string.Compare(className, debuggerClassName, true) == 0))
                {
                    DebuggerDetector.debuggerWindowFound = true;
                    return 0;
                }
            }
            return 1;
        }
        
        internal static string GetWindowClassName(IntPtr window)
        {
            // The buffer capacity of 260 is also passed as the limit, so GetClassName cannot write
            // past the buffer and longer class names come back cut short.
            StringBuilder className = new StringBuilder(260);
            DebuggerDetector.GetClassName(window, className, className.Capacity);
            return className.ToString();
        }
        
        /// <summary>
        /// Throws a plain Exception when a debugger is found and returns normally otherwise.
        /// </summary>
        internal static void ThrowIfDebuggerAttached()
        {
            if (DebuggerDetector.IsDebuggerAttached())
            {
                string message = HOM.K(6587);
                throw new Exception(string.Format(HOM.K(6604), message, ""));
            }
        }
        
        /// <summary>
        /// Any exception from any step reaches the outer catch and yields false, so a failing check
        /// counts as no debugger found rather than a positive.
        /// </summary>
        internal static bool IsDebuggerAttached()
        {
            try
            {
                if (Debugger.IsAttached)
                {
                    return true;
                }
                IntPtr kernel = DebuggerDetector.LoadLibrary(HOM.K(6738));
                IsDebuggerPresent isDebuggerPresent = DebuggerDetector.GetIsDebuggerPresent(kernel, HOM.K(6763));
                if (((isDebuggerPresent != null) 
                            && (isDebuggerPresent() != 0)))
                {
                    return true;
                }
                uint processId = DebuggerDetector.GetCurrentProcessId();
                // Opens this process by its own id with access mask 1024; if the open fails and
                // returns a zero handle, the remote check is skipped and the remaining checks
                // still run.
                IntPtr process = DebuggerDetector.OpenProcess(1024, 0, processId);
                if ((IntPtr.Zero != process))
                {
                    try
                    {
                        CheckRemoteDebuggerPresent checkRemoteDebuggerPresent = DebuggerDetector.GetCheckRemoteDebuggerPresent(kernel, HOM.K(6798));
                        if ((checkRemoteDebuggerPresent != null))
                        {
                            int debuggerPresent = 0;
                            // A nonzero return means the query itself succeeded, and only then is
                            // the out flag trusted; both must hold for a positive.
                            if (((checkRemoteDebuggerPresent(process, ref debuggerPresent) != 0) 
                                        && (0 != debuggerPresent)))
                            {
                                return true;
                            }
                        }
                    }
                    finally
                    {
                        // Runs on every path out of the try, including the early return true, so
                        // the process handle is always released.
                        DebuggerDetector.CloseHandle(process);
                    }
                }
                bool closeFailed = false;
                try
                {
                    // Passes a fixed handle value that this code never opened; a failed return is
                    // ignored, and only an exception thrown by the call counts as a positive.
                    DebuggerDetector.CloseHandle(new IntPtr(305419896));
                }
                catch
                {
                    closeFailed = true;
                }
                if (closeFailed)
                {
                    return true;
                }
                try
                {
                    IntPtr user = DebuggerDetector.LoadLibrary(HOM.K(6851));
                    EnumWindows enumWindows = DebuggerDetector.GetEnumWindows(user, HOM.K(6872));
                    if ((enumWindows != null))
                    {
                        // Cleared before each enumeration so a match from an earlier call cannot
                        // leak into this result.
                        DebuggerDetector.debuggerWindowFound = false;
                        // EnumWindows runs the callback synchronously for each window, so the flag
                        // holds its final value once this call returns.
                        enumWindows(new EnumWindowsProc(DebuggerDetector.EnumWindowsCallback), IntPtr.Zero);
                        if (DebuggerDetector.debuggerWindowFound)
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
            return false;
        }
        
        /// <summary>
        /// Sequential layout keeps the six pointer-sized fields in declaration order when the
        /// object is marshalled to native code.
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

        internal delegate void OutputDebugString([MarshalAs(UnmanagedType.LPStr)] string lpOutputString);

        internal delegate int IsDebuggerPresent();

        internal delegate int CheckRemoteDebuggerPresent(IntPtr hProcess, ref int pbDebuggerPresent);

        internal delegate int QueryProcessDebugPort(IntPtr ProcessHandle, int ProcessInformationClass, out uint debugPort, uint ProcessInformationLength, out uint ReturnLength);

        internal delegate int QueryProcessBasicInformation(IntPtr ProcessHandle, int ProcessInformationClass, ProcessBasicInformation ProcessInformation, uint ProcessInformationLength, out uint ReturnLength);

        internal delegate int EnumWindowsProc(IntPtr wnd, IntPtr lParam);

        internal delegate int EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);
    }
}
