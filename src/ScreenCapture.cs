using System;
using System.Runtime.InteropServices;
using System.Drawing;

public class ScreenCapture {
    private struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }

    // Declare GetForegroundWindow
    [DllImport("user32.dll")]
    static extern IntPtr GetForegroundWindow();

    // Desktop
    [ DllImport("user32.dll", CharSet=CharSet.Auto, ExactSpelling = true) ]
    public static extern IntPtr GetDesktopWindow();

    // Declare GetWindowRect
    [DllImport("user32.dll")]
    static extern IntPtr GetWindowRect(IntPtr hWnd, ref Rect rect);
    
    // Take a screen capture of the main desktop
    // call this overload if you want a screenshot of the main desktop
    public static Bitmap CaptureDesktop()
    {
        return CaptureWindow(GetDesktopWindow());
    }

    // Take a screen capture of the currently active window
    // call this overload if you want a screenshot of the current window
    public static Bitmap CaptureActiveWindow()
    {
        return CaptureWindow(GetForegroundWindow());
    }

    // Take a snapshot of any window
    // this overload can be called with an hWnd of a specific window
    public static Bitmap CaptureWindow(IntPtr handle)
    {
        Rect windowRect = new Rect();

        // Setting the rect of the window
        GetWindowRect(handle, ref windowRect);

        // Get size of the screenshot you need
        Rectangle bounds = new Rectangle(windowRect.Left, windowRect.Top, windowRect.Right - windowRect.Left, windowRect.Bottom - windowRect.Top);

        // Create a memory bitmap to the size of the bounds of the screenshot
        Bitmap result = new Bitmap(bounds.Width, bounds.Height);

        using (Graphics graphics = Graphics.FromImage(result))
        {
            // Screenshot
            graphics.CopyFromScreen(new Point(bounds.Left, bounds.Top), Point.Empty, bounds.Size);
        }
        return result;
    }
} 
