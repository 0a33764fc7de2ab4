/*
 * Binds the Win32 MessageBox function. On first use of the class, it fills a private message from
 * embedded string 0 passed through Module.DecryptString, so EmbeddedStringTable.Initialize must
 * have run by then.
 */
using System;
using System.Runtime.InteropServices;
using EmbeddedStrings;

namespace Native
{
    class MessageBoxHelper
    {
        private static string message;

        [DllImport("user32.dll", EntryPoint = "MessageBox", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int MessageBox(
            IntPtr hWnd,
            string text,
            string caption,
            uint type);

        private static string Message
        {
            get { return message; }
            set { message = value; }
        }

        static MessageBoxHelper()
        {
            Message = Module.DecryptString(
                EmbeddedStringTable.GetString(0)
            );
        }
    }
}
