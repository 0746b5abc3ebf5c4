/*
 * Win32 kernel32 imports for opening a named event and closing its handle; OpenEvent returns
 * IntPtr.Zero on failure, and each handle it opens needs CloseHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace MediaController.ViewUtils
{
    public enum OpenEventFlags : uint
    {
        SYNCHRONIZE = 0x00100000,
        EVENT_MODIFY_STATE = 0x00000002,
        STANDARD_RIGHTS_REQUIRED = 0x000F0000,
        /// <summary>
        /// The combined value is 0x001F0003.
        /// </summary>
        EVENT_ALL_ACCESS = (STANDARD_RIGHTS_REQUIRED | SYNCHRONIZE | 0x03)
    }

    public static class UnsafeNativeMethods
    {
        [DllImport("kernel32", EntryPoint = "OpenEvent")]
        public static extern IntPtr OpenEvent(OpenEventFlags flags, bool fInherit, string name);

        [DllImport("kernel32")]
        public static extern bool CloseHandle(IntPtr h);
    }
}
