/*
 * Hides the calling thread's active window through user32.dll by passing 0 (SW_HIDE) to
 * ShowWindow; this requires Windows.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Sydenor.Utils
{
    public static class WindowsSysCall
    {
        private const int HideWindowCommand = 0;

        [DllImport("user32.dll")]
        private static extern System.IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

        public static void HideUnityMainWindow()
        {
            var windowHandle = GetActiveWindow();

            // A null handle means there is no active window, so nothing is hidden.
            if (windowHandle != System.IntPtr.Zero){
                ShowWindow(windowHandle, HideWindowCommand);
            }
        }
    }
}
