/*
 * Exposes three user32 calls: showing a window asynchronously with a show command, bringing a
 * window to the foreground, and posting a message without waiting.
 */
using System;
using System.Runtime.InteropServices;

namespace InGameCommonLibrary
{
  public class Native
  {
    [DllImport("user32.dll")]
    public static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

    [DllImport("user32.dll")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    public static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
  }
}
