/*
 * Decides whether the current process is being debugged by running a chain of probes, and
 * ThrowIfDebugged turns a positive answer into an exception. Win32 functions are bound through
 * P/Invoke, and several exports are fetched with GetProcAddress straight into typed delegates.
 * IsDebugged tries the probes in a fixed order and returns true at the first one that fires: the
 * managed Debugger.IsAttached flag, an IsDebuggerPresentDelegate, a
 * CheckRemoteDebuggerPresentDelegate on a handle to its own process, a CloseHandle call, and a
 * window enumeration. During that enumeration CheckWindowClass reports back only through the
 * static debuggerWindowFound flag.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;

namespace Torverex.Sympholight.Scripting
{
    internal sealed class NativeMethods
    {
        /// <summary>
        /// Access right passed to OpenProcess. 0x0400 is the Win32 PROCESS_QUERY_INFORMATION right,
        /// which is what the remote check needs on the process handle.
        /// </summary>
        private const uint ProcessQueryInformation = 0x0400;

        internal delegate int QueryInformationProcessDelegate(IntPtr ProcessHandle, int ProcessInformationClass,
          NativeMethods.ProcessBasicInformation ProcessInformation,
          uint ProcessInformationLength, out uint ReturnLength);

        /// <summary>
        /// Sequential layout keeps the fields marshalled in declared order. Every field is an
        /// IntPtr, so the struct's size follows the process bitness.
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

        /// <summary>
        /// Follows the EnumWindows callback rule: a nonzero return continues the enumeration and
        /// zero stops it, which is how CheckWindowClass ends the walk early on a match.
        /// </summary>
        internal delegate int EnumWindowsCallback(IntPtr wnd, IntPtr lParam);

        /// <summary>
        /// Only channel from CheckWindowClass back to IsDebugged, because the enumeration is
        /// started with a zero lParam. IsDebugged resets it before each walk and reads it
        /// afterwards.
        /// </summary>
        private static bool debuggerWindowFound;

        internal delegate int IsDebuggerPresentDelegate();

        internal delegate int QueryDebugPortDelegate(IntPtr ProcessHandle, int ProcessInformationClass,
        out uint debugPort,
        uint ProcessInformationLength, out uint ReturnLength);

        internal delegate int CheckRemoteDebuggerPresentDelegate(IntPtr hProcess, ref int pbDebuggerPresent);

        internal static uint savedProcessId;
        internal static uint savedAccessRights;
        internal static int savedState;

        internal delegate void OutputDebugStringDelegate([MarshalAs(UnmanagedType.LPStr)] string lpOutputString);

        [DllImport("kernel32.dll", EntryPoint = "SetLastError", ExactSpelling = true)]
        internal static extern void SetLastError(uint p0);

        [DllImport("kernel32.dll", EntryPoint = "CloseHandle", ExactSpelling = true)]
        internal static extern int CloseHandle(System.IntPtr p0);
        
        [DllImport("kernel32.dll", EntryPoint = "OpenProcess", ExactSpelling = true)]
        internal static extern IntPtr OpenProcess(uint p0, int p1, uint p2);

        [DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId", ExactSpelling = true)]
        internal static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, SetLastError = true)]
        internal static extern System.IntPtr LoadLibrary(string p0);
        
        /// <summary>
        /// These externs all bind the same GetProcAddress entry point, each with a different
        /// delegate return type. The marshaller therefore turns the returned function pointer into
        /// the typed delegate, and IsDebugged checks each one for null before calling it.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern QueryInformationProcessDelegate GetQueryInformationProcess(System.IntPtr p0, string p1);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern QueryDebugPortDelegate GetQueryDebugPort(System.IntPtr p0, string p1);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern CheckRemoteDebuggerPresentDelegate GetCheckRemoteDebuggerPresent(System.IntPtr p0, string p1);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern IsDebuggerPresentDelegate GetIsDebuggerPresent(System.IntPtr p0, string p1);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern OutputDebugStringDelegate GetOutputDebugString(System.IntPtr p0, string p1);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, ExactSpelling = true)]
        internal static extern EnumWindowsDelegate GetEnumWindows(System.IntPtr p0, string p1);

        [DllImport("user32.dll", EntryPoint = "GetClassName", CharSet = CharSet.Auto)] 
        internal static extern int GetClassName(System.IntPtr p0, StringBuilder p1, int p2);

        internal delegate int EnumWindowsDelegate(EnumWindowsCallback lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// Gets the window's class name and compares it case-insensitively with each entry of
        /// classNames. On the first match it sets debuggerWindowFound and returns 0 to stop
        /// enumerating; otherwise it returns 1 to move to the next window.
        /// </summary>
        private static int CheckWindowClass(IntPtr wnd, IntPtr lParam)
        {
            var classNames = new String[] { SNK.P(6572) };
            string className = GetWindowClassName(wnd);

            foreach (string name in classNames)
            {
                if (String.Compare(className, name, true) == 0)
                {
                    debuggerWindowFound = true;
                    return 0;
                }
            }

            return 1;
        }

        internal static string GetWindowClassName(System.IntPtr p0)
        {
            // Capacity is 260 characters and GetClassName writes at most that many, terminator
            // included, so a longer class name comes back cut short. The call's return value is
            // ignored, so a failed call simply leaves the builder empty.
            var largeBuffer = new StringBuilder(260);
            GetClassName(p0, largeBuffer, largeBuffer.Capacity);
            return largeBuffer.ToString();
        }

        /// <summary>
        /// Returns normally when IsDebugged is false. Otherwise it throws a plain Exception whose
        /// message is built by String.Format from three SNK.P strings.
        /// </summary>
        internal static void ThrowIfDebugged()
        {
            if (IsDebugged())
            {
                String reason = SNK.P(6587);
                throw new Exception(String.Format(SNK.P(6604), reason, SNK.P(6634)));
            }
        }

        /// <summary>
        /// The probes run cheapest first and stop at the first positive. The outer catch swallows
        /// any exception a probe raises and falls through to false, so a failure anywhere counts as
        /// not debugged.
        /// </summary>
        internal static bool IsDebugged()
        {
            try
            {
                if (Debugger.IsAttached)
                    return true;

                // This one library handle serves both the IsDebuggerPresentDelegate lookup and the
                // CheckRemoteDebuggerPresentDelegate lookup further down.
                IntPtr libraryHandle = LoadLibrary(SNK.P(6738));
                IsDebuggerPresentDelegate pddbp = GetIsDebuggerPresent(libraryHandle, SNK.P(6763));

                if (pddbp != null && pddbp() != 0)
                {
                    return true;
                }

                uint processId = GetCurrentProcessId();
                // Opens its own process with query rights only and no handle inheritance. If
                // OpenProcess returns zero, the remote check is skipped and the remaining probes
                // still run.
                IntPtr ProcessHandle = OpenProcess(ProcessQueryInformation, 0x0, processId);

                if (ProcessHandle != IntPtr.Zero)
                {
                    try
                    {
                        CheckRemoteDebuggerPresentDelegate pcrdp = GetCheckRemoteDebuggerPresent(libraryHandle, SNK.P(6798));

                        if (pcrdp != null)
                        {
                            int DebuggerPresent = 0;

                            // Two conditions must both hold: a nonzero return means the call
                            // succeeded, and a nonzero DebuggerPresent means it reported a
                            // debugger. A failed call is therefore treated as not debugged.
                            if (pcrdp(ProcessHandle, ref DebuggerPresent) != 0 && DebuggerPresent != 0)
                            {
                                return true;
                            }
                        }
                    }
                    finally
                    {
                        // The finally block closes the handle on every path out, including the
                        // early return true.
                        CloseHandle(ProcessHandle);
                    }
                }

                bool exceptionThrown = false;

                try
                {
                    // Passes a fixed handle value to CloseHandle. Only an exception thrown by the
                    // call counts as positive; its return value is ignored.
                    CloseHandle(new IntPtr(0x12345678));
                }
                catch (Exception)
                {
                    exceptionThrown = true;
                }

                if (exceptionThrown == true) return true;

                IntPtr windowLibraryHandle = LoadLibrary(SNK.P(6851));
                EnumWindowsDelegate enumDelegate = GetEnumWindows(windowLibraryHandle, SNK.P(6872));

                if (enumDelegate != null)
                {
                    try
                    {
                        // Reset before enumerating so that a match left over from an earlier call
                        // cannot make this one report true.
                        debuggerWindowFound = false;
                        enumDelegate(new EnumWindowsCallback(CheckWindowClass), IntPtr.Zero);

                        if (debuggerWindowFound) return true;
                    }
                    catch { }
                }
            }
            catch { }

            return false;
        }
    }
}
