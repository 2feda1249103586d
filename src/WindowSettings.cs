/*
 * Keeps a window's placement (position, size and state) in the user settings: it is read back
 * when the window's handle is created and saved again whenever the window closes. The Win32
 * WINDOWPLACEMENT structure is stored as XML, built from the RECT and POINT structures.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Xml.Serialization;

namespace AdsHelper
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WINDOWPLACEMENT
    {
        public int length;
        public int flags;
        public int showCmd;
        public POINT minPosition;
        public POINT maxPosition;
        public RECT normalPosition;
    }

    public static class WindowSettings
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMAXIMIZED = 3;

        [DllImport("user32.dll")]
        private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        /// <summary>
        /// With save set, the window reopens where it was left.
        /// </summary>
        public static void SetSave(Window window, bool save)
        {
            if (!save)
                return;
            window.SourceInitialized += (sender, e) => Restore(window);
            window.Closing += (sender, e) => Store(window);
        }

        private static void Restore(Window window)
        {
            string xml = Properties.Settings.Default.WindowPlacement;
            if (string.IsNullOrEmpty(xml))
                return;
            try
            {
                WINDOWPLACEMENT placement;
                using (var reader = new StringReader(xml))
                    placement = (WINDOWPLACEMENT)new XmlSerializer(typeof(WINDOWPLACEMENT)).Deserialize(reader);
                placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
                placement.flags = 0;
                // A window left minimized or hidden in the tray opens as a normal window.
                placement.showCmd = placement.showCmd == SW_SHOWMAXIMIZED ? SW_SHOWMAXIMIZED : SW_SHOWNORMAL;
                SetWindowPlacement(new WindowInteropHelper(window).Handle, ref placement);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        private static void Store(Window window)
        {
            WINDOWPLACEMENT placement;
            if (!GetWindowPlacement(new WindowInteropHelper(window).Handle, out placement))
                return;
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(WINDOWPLACEMENT)).Serialize(writer, placement);
                Properties.Settings.Default.WindowPlacement = writer.ToString();
            }
            Properties.Settings.Default.Save();
        }
    }
}
