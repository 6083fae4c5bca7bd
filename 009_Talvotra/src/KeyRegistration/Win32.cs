/*
 * Declares user32 imports for sending and posting window messages, reading key state, locking
 * window updates and reading window attributes, plus numeric message and flag constants. Two
 * exception types build their messages from string-table text, and the line-specific one places
 * its formatted template after the shared prefix.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace KeyRegistration
{
  class NativeMethods
  {
    #region DLLs

    /// <summary>
    /// Passes NativePoint by reference so the native side can read or write x and y in place; the
    /// next overload takes a raw pointer and returns IntPtr.
    /// </summary>
    [DllImport("user32", EntryPoint = "SendMessage")]
    public static extern int SendMessage(IntPtr hwnd, int wMsg, int wParam, ref NativePoint lParam);

    [DllImport("user32", EntryPoint = "SendMessage")]
    public static extern IntPtr SendMessage(IntPtr hwnd, int wMsg, int wParam, IntPtr lParam);

    [DllImport("User32.dll", EntryPoint = "PostMessage")]
    public static extern int PostMessage(IntPtr handle, int msg, int wParam, [MarshalAs(UnmanagedType.LPStr)] string lParam);

    [DllImport("user32", EntryPoint = "PostMessage")]
    public static extern int PostMessage(IntPtr hWnd, int Msg, int wParam, int lParam);

    [DllImport("user32", EntryPoint = "GetKeyState")]
    public static extern short GetKeyState(int nVirtKey);

    // Performance
    [DllImport("user32", EntryPoint = "LockWindowUpdate")]
    public static extern int LockWindowUpdate(IntPtr hWnd);

    // AutoCompleteBox
    [DllImport("user32.dll", EntryPoint = "GetWindowLong", CharSet = CharSet.Auto)]
    public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    #endregion DLLs

    #region Declarations

    /// <summary>
    /// Two ints in declaration order, matching the Win32 POINT layout.
    /// </summary>
    public struct NativePoint
    {
      public int x;
      public int y;
    }

    public const int WmUser = 1024;
    public const int WmPaint = 15;
    public const int WmKeyDown = 256;
    public const int WmKeyUp = 257;
    public const int WmChar = 258;
    public const int WmSetRedraw = 11;
    public const int MessageCode1083 = 1083;
    public const int MessageCode1093 = 1093;
    public const int MessageCode1245 = 1245;
    public const int MessageCode1246 = 1246;
    public const int MessageCode17 = 17;
    public const int MessageCode38 = 38;
    public const int MessageCode40 = 40;
    public const int MessageCode144 = 144;
    public const short ShortFlagOne = 1;
    public const short ShortFlag128 = 128;
    public const int NegativeCode16 = -16;
    public const int FlagValue2097152 = 2097152;
    public const int FlagValue1048576 = 1048576;

    #endregion Declarations

    /// <summary>
    /// The private constructor keeps this static-only holder from being instantiated.
    /// </summary>
    private NativeMethods()
    {
    }
  }

  class EditorException : Exception { public EditorException(string message) : base(App.Popup.StringTable.ReadSegment10048Len42() + message) { } }
  /// <summary>
  /// The line number is formatted into a string-table template, and the base constructor then puts
  /// the shared prefix in front.
  /// </summary>
  class LineException : EditorException { public LineException(int line) : base(string.Format(App.Popup.StringTable.ReadSegment9540Len174(), line)) { } }
}
