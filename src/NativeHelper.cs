/*
 * Declares P/Invoke entry points into two native libraries: CCM.DLL for session enumeration,
 * engine window lookup and library setup and teardown, and ControlPanelPlugin.dll for registration
 * and icon notifications. Each library is loaded by the runtime when one of its methods is first
 * called. A missing DLL therefore shows up then, as DllNotFoundException, rather than at startup.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace ZaltaTor
{
    internal static class NativeHelper
    {
        /// <summary>
        /// LPStr with CharSet.Ansi marshals the name as a null-terminated ANSI string.
        /// </summary>
        [DllImport("CCM.DLL", EntryPoint = "CCMInitialize", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern int CCMInitialize([MarshalAs(UnmanagedType.LPStr)] string lpszAppName);

        /// <summary>
        /// Returns a count and an unmanaged pointer; the buffer's layout and who frees it are
        /// decided by the native library.
        /// </summary>
        [DllImport("CCM.DLL", EntryPoint = "CCMEnumerateSessions", CallingConvention = CallingConvention.StdCall)]
        public static extern int CCMEnumerateSessions(out UInt32 lpSessions, out IntPtr lppSessions);

        /// <summary>
        /// Backed by int, the width of the native 32-bit LONG status the CCM calls return.
        /// </summary>
        public enum CCMResult : int
        {
            CCM_OK = 0,
            CCM_ERROR = -1
        }

        /// <summary>
        /// Returns CCMResult directly, so callers compare against CCM_OK instead of a raw int as
        /// with the other CCM calls.
        /// </summary>
        [DllImport("CCM.DLL", EntryPoint = "CCMWindowSE_GetEngineMainWindow", CallingConvention = CallingConvention.StdCall)]
        public static extern CCMResult CCMWindowSE_GetEngineMainWindow(UInt32 SessionID, out IntPtr lpMainWindow);

        [DllImport("CCM.DLL", EntryPoint = "CCMUninitialize", CallingConvention = CallingConvention.StdCall)]
        public static extern int CCMUninitialize();

        /// <summary>
        /// CharSet.Auto means Unicode on Windows. SetLastError is false, so
        /// Marshal.GetLastWin32Error says nothing about these calls.
        /// </summary>
        [DllImport("ControlPanelPlugin.dll", CharSet = CharSet.Auto, SetLastError = false)]
        public static extern void ReceiverRegister(IntPtr pContext);

        [DllImport("ControlPanelPlugin.dll", CharSet = CharSet.Auto, SetLastError = false)]
        public static extern void ReceiverUnregister(IntPtr pContext);

        /// <summary>
        /// The native side may write into the StringBuilder, but only within its Capacity, so
        /// callers size it before the call.
        /// </summary>
        [DllImport("ControlPanelPlugin.dll", CharSet = CharSet.Auto, SetLastError = false)]
        public static extern void IconItemSelected(
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder message
        );

        [DllImport("ControlPanelPlugin.dll", CharSet = CharSet.Auto, SetLastError = false)]
        public static extern void RegisterReceiverExit(IntPtr handler);

        /// <summary>
        /// Sequential ANSI layout: each ByValTStr field is an inline 256-char array and each int is
        /// 4 bytes, so field order and sizes must match the native struct exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CCM_ICASession
        {
            public int SessionID;
            /// <summary>
            /// SizeConst counts the terminator, so at most 255 characters come back in each string
            /// field.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String ServerName;
            public int ServerProtocol;
            public int SessionWidth;
            public int SessionHeight;
            public int ColorDepth;
            public int AudioQuality;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String WorkingDirectory;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String InitialProgram;
            public int WindowWidth;
            public int WindowHeight;
            public int WindowPosX;
            public int WindowPosY;
            public int WindowState;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String Domain;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String UserName;
            public int ClientAudioMapping;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String Address;
            public int EncryptionLevel;
            public int SeamlessMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String Title;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public String AppName;
        }
    }
}
