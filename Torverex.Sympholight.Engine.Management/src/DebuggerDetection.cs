namespace Torverex.Sympholight.Engine.Management {
    using System;
    using System.Text;
    using System.Runtime.InteropServices;
    /// <summary>
    /// Combines several checks for an attached debugger. Any positive result makes CheckThreads
    /// throw.
    /// </summary>
    internal sealed class DebuggerDetection
    {
        internal static uint PROCESS_DEBUG_PORT;

        internal static uint PROCESS_BASIC_INFORMATION_CLASS;

        internal static int STATUS_SUCCESS;

        [System.Runtime.InteropServices.DllImport ("kernel32.dll", ExactSpelling = true), System.Runtime.InteropServices.PreserveSig]
        internal static extern void SetLastError (uint dwErrorCode);

        [System.Runtime.InteropServices.DllImport ("kernel32.dll", ExactSpelling = true), System.Runtime.InteropServices.PreserveSig]
        internal static extern int CloseHandle (IntPtr hObject);

        [System.Runtime.InteropServices.DllImport ("kernel32.dll", ExactSpelling = true), System.Runtime.InteropServices.PreserveSig]
        internal static extern IntPtr OpenProcess (uint dwDesiredAccess, int bInheritHandle, uint dwProcessId);

        [System.Runtime.InteropServices.DllImport ("kernel32.dll", ExactSpelling = true), System.Runtime.InteropServices.PreserveSig]
        internal static extern uint GetCurrentProcessId ();
        [System.Runtime.InteropServices.DllImport ("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true), System.Runtime.InteropServices.PreserveSig]
        internal static extern IntPtr LoadLibrary (string lpFileName);

        [System.Runtime.InteropServices.DllImport ("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi), System.Runtime.InteropServices.PreserveSig]
        internal static extern NtQueryInformationProcess GetProcAddress (IntPtr hModule, string procName);
        [System.Runtime.InteropServices.DllImport ("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi), System.Runtime.InteropServices.PreserveSig]
        internal static extern NtSetInformationThread GetProcAddressForThreadInformationProcess (IntPtr hModule, string procName);

        [System.Runtime.InteropServices.DllImport ("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi), System.Runtime.InteropServices.PreserveSig]
        internal static extern CheckRemoteDebuggerPresent GetProcAddressForCheckRemoteDebuggerPresent(IntPtr hModule, string procName);
        [System.Runtime.InteropServices.DllImport ("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi), System.Runtime.InteropServices.PreserveSig]
        internal static extern IsDebuggerPresent GetProcAddressForFunctionIsDebuggerPresent (IntPtr hModule, string procName);
        [System.Runtime.InteropServices.DllImport ("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi), System.Runtime.InteropServices.PreserveSig]
        internal static extern OutputDebugStringA GetProcAddressForOutputDebugStringA (IntPtr hModule, string procName);
        [System.Runtime.InteropServices.DllImport ("kernel32.dll", EntryPoint = "GetProcAddress", ExactSpelling = true, CharSet = System.Runtime.InteropServices.CharSet.Ansi), System.Runtime.InteropServices.PreserveSig]
        internal static extern EnumWindows GetProcAddressForEnumWindows (IntPtr hModule, string procName);

        [System.Runtime.InteropServices.DllImport ("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto), System.Runtime.InteropServices.PreserveSig]
        internal static extern int GetClassName (IntPtr hwnd, StringBuilder lpClassName, int nMaxCount);

        [StructLayout (LayoutKind.Sequential)]
        internal sealed class PROCESS_BASIC_INFORMATION
        {
            internal IntPtr Reserved1;
            internal IntPtr PebBaseAddress;
            internal IntPtr Reserved2_0;
            internal IntPtr Reserved2_1;
            internal IntPtr UniqueProcessId;
            internal IntPtr Reserved3;
        }

        internal delegate int IsDebuggerPresent ();

        internal delegate int EnumWindowsProc (IntPtr wnd, IntPtr lParam);

        internal delegate int NtQueryInformationProcess (IntPtr ProcessHandle, int ProcessInformationClass, PROCESS_BASIC_INFORMATION ProcessInformation, uint ProcessInformationLength, out uint ReturnLength);

        internal delegate int NtSetInformationThread (IntPtr ProcessHandle, int ProcessInformationClass, out uint debugPort, uint ProcessInformationLength, out uint ReturnLength);

        internal delegate int CheckRemoteDebuggerPresent (IntPtr hProcess, ref int pbDebuggerPresent);

        internal delegate void OutputDebugStringA ([MarshalAs(UnmanagedType.LPStr)] string lpOutputString);

        internal delegate int EnumWindows (EnumWindowsProc lpEnumFunc, IntPtr lParam);

        private static bool _suspiciousWindowFound;
        /// <summary>
        /// Called once per top-level window. Returning 0 stops the enumeration at the first
        /// class-name match, compared without regard to case.
        /// </summary>
        static int EnumWindowsCallback (IntPtr Hand, IntPtr lParam)
        {
            string[] windowClassNames = new string[]
            {
                EmbeddedStrings.Get (1701)
            };
            string name = GetClassNameOfWindow(Hand);
            foreach (string windowClassName in windowClassNames)
            {
                if (String.Compare(name, windowClassName, true) == 0)
                {
                    _suspiciousWindowFound = true;
                    return 0;
                }
            }
            return 1;
        }

        internal static string GetClassNameOfWindow (IntPtr wnd)
        {
            // A 260-character buffer bounds the class name. Longer names are truncated by
            // GetClassName.
            StringBuilder strbClassName = new StringBuilder (260);
            GetClassName (wnd, strbClassName, strbClassName.Capacity);
            return strbClassName.ToString ();
        }

        internal static void CheckThreads ()
        {
            if (CheckThreadsRest ())
            {
                string title = EmbeddedStrings.Get (1716);
                throw new Exception (string.Format (EmbeddedStrings.Get (1733), title, ""));
            }
        }

        /// <summary>
        /// Every check is wrapped so that a failing API call counts as "no debugger". Only an
        /// explicit positive result returns true.
        /// </summary>
        internal static bool CheckThreadsRest ()
        {
            try
            {
                if (System.Diagnostics.Debugger.IsAttached) return true;
                IntPtr krprocessHandle = LoadLibrary (EmbeddedStrings.Get (1867));
                IsDebuggerPresent isDebuggerPresent = GetProcAddressForFunctionIsDebuggerPresent(krprocessHandle, EmbeddedStrings.Get (1892));
                if (isDebuggerPresent != null && isDebuggerPresent () != 0) return true;

                uint thId = GetCurrentProcessId ();
                // 0x400 requests query-information access on the current process, which is enough
                // for the remote-debugger check. The handle is always closed in the finally block.
                IntPtr hTh = OpenProcess (0x400, 0, thId);
                if (hTh != IntPtr.Zero)
                {
                    try
                    {
                        CheckRemoteDebuggerPresent checkRemoteDebugger = GetProcAddressForCheckRemoteDebuggerPresent(krprocessHandle, EmbeddedStrings.Get (1927));
                        if (checkRemoteDebugger != null)
                        {
                            int debuggerPresent = 0;
                            if (checkRemoteDebugger (hTh, ref debuggerPresent) != 0 && debuggerPresent != 0) return true;
                        }
                    }
                    finally
                    {
                        CloseHandle (hTh);
                    }
                }

                bool err = false;
                try
                {
                    // Closing an invalid handle normally just returns failure. An exception here
                    // is taken as a sign of a debugger, so the call must stay outside the outer
                    // success paths.
                    CloseHandle (new IntPtr (0x12345678));
                }
                catch
                {
                    err = true;
                }
                if (err) return true;

                try
                {
                    IntPtr h_user32Subprocess = LoadLibrary (EmbeddedStrings.Get (1980));
                    EnumWindows enumWindows = GetProcAddressForEnumWindows(h_user32Subprocess, EmbeddedStrings.Get (2001));
                    if (enumWindows != null)
                    {
                        // The flag is reset before each enumeration, so a match from an earlier
                        // call does not carry over.
                        _suspiciousWindowFound = false;
                        enumWindows (EnumWindowsCallback, IntPtr.Zero);
                        if (_suspiciousWindowFound) return true;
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
    }
}
