/*
 * Ends the current WinINet browser session for this process, clearing session state that the WPF
 * WebBrowser control shares.
 */
using System;
using System.Runtime.InteropServices;

namespace BrineRa.MaintenancePro.ProcedureEditor.Controls
{
    static class WebBrowserHelper
    {
        const int INTERNET_OPTION_END_BROWSER_SESSION = 42;

        [DllImport("wininet.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool InternetSetOption(int hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        public static bool EndBrowserSession()
        {
            return SetOption(INTERNET_OPTION_END_BROWSER_SESSION, null);
        }

        /// <summary>
        /// With no option value, a null pointer and zero length are passed, since ending a session
        /// takes no buffer. Handle 0 applies the setting process-wide rather than to one
        /// connection.
        /// </summary>
        static bool SetOption(int settingCode, int? option)
        {
            IntPtr optionPtr = IntPtr.Zero;
            int length = 0;
            if (option.HasValue)
            {
                length = sizeof(int);
                optionPtr = Marshal.AllocCoTaskMem(length);
                Marshal.WriteInt32(optionPtr, option.Value);
            }

            bool success = InternetSetOption(0, settingCode, optionPtr, length);

            if (optionPtr != IntPtr.Zero)
                Marshal.Release(optionPtr);

            return success;
        }
    }
}
