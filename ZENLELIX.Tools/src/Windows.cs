/*
 * Collects Win32 helpers for a Windows desktop client: message and scroll constants, and P/Invoke
 * declarations for user32. It also has wrappers that fill a ScrollInfo and bring a window forward,
 * a machine identifier taken from a network adapter, and file-size helpers. The scroll wrappers
 * set the struct's size and mask before calling GetScrollInfo, which the Win32 API needs in order
 * to know which fields to fill.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;

namespace ZENLELIX.Tools
{
    public static class Windows
    {
        public const int WM_KEYDOWN = 0x0100;
        public const int WM_HSCROLL = 276;
        public const int WM_VSCROLL = 277;
        public const int SB_THUMBPOSITION = 4; // for WM_VSCROLL and WM_HSCROLL codes
        public const int SB_THUMBTRACK = 5; // for WM_VSCROLL and WM_HSCROLL codes
        public const int SB_LINEUP = 0;
        public const int SB_LINELEFT = 0;
        public const int SB_LINEDOWN = 1;
        public const int SB_LINERIGHT = 1;
        public const int SB_PAGEUP = 2;
        public const int SB_PAGELEFT = 2;
        public const int SB_PAGEDOWN = 3;
        public const int SB_PAGERIGHT = 3;
        public const int SB_PAGETOP = 6;
        public const int SB_LEFT = 6;
        public const int SB_BOTTOM = 7;
        public const int SB_RIGHT = 7;
        public const int SB_ENDSCROLL = 8;
        public const int SIF_TRACKPOS = 0x00000010;
        public const int SIF_RANGE = 0x00000001;
        public const int SIF_POS = 0x00000004;
        public const int SIF_PAGE = 0x00000002;
        /// <summary>
        /// SIF_ALL requests range, page, position and tracking position in one call.
        /// </summary>
        public const int SIF_ALL = SIF_RANGE | SIF_PAGE | SIF_POS | SIF_TRACKPOS;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int SendMessage(IntPtr hWnd,int wMsg,IntPtr wParam,IntPtr lParam);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int GetScrollInfo(IntPtr hWnd, int n, ref ScrollInfo lpScrollInfo);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern int SetScrollInfo(IntPtr hWnd, int n, ref ScrollInfo lpScrollInfo);
        [DllImport("User32")]
        public static extern int ShowWindow(int hwnd, int nCmdShow);
        [DllImport("User32")]
        public static extern int SetForegroundWindow(int hwnd);

        /// <summary>
        /// Bar 0 selects the horizontal scroll bar, and cbSize must hold the struct's marshalled
        /// size for user32 to accept the call.
        /// </summary>
        public static void GetHorizontalScrollInfo(IntPtr handle, int mask, ref ScrollInfo scrollInfo)
        {
            scrollInfo.fMask = mask;
            scrollInfo.cbSize = Marshal.SizeOf(scrollInfo);
            GetScrollInfo(handle, 0, ref scrollInfo);
        }

        /// <summary>
        /// Works the same as the horizontal form but uses bar 1, the vertical scroll bar.
        /// </summary>
        public static void GetVerticalScrollInfo(IntPtr handle, int mask, ref ScrollInfo scrollInfo)
        {
            scrollInfo.fMask = mask;
            scrollInfo.cbSize = Marshal.SizeOf(scrollInfo);
            GetScrollInfo(handle, 1, ref scrollInfo);
        }

        public const int SW_HIDE = 0;
        public const int SW_MAXIMIZE = 3;
        public const int SW_MINIMIZE = 6;
        public const int SW_RESTORE = 9;
        public const int SW_SHOW = 5;
        public const int SW_SHOWDEFAULT = 10;
        public const int SW_SHOWMAXIMIZED = 3;
        public const int SW_SHOWMINIMIZED = 2;
        public const int SW_SHOWMINNOACTIVE = 7;
        public const int SW_SHOWNA = 8;
        public const int SW_SHOWNOACTIVATE = 4;
        public const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// Shows the window with SW_SHOW, keeping its current size and position, then asks for it
        /// to become the foreground window.
        /// </summary>
        public static void BringWindowToFront(int hwnd)
        {
            ShowWindow(hwnd, SW_SHOW);
            SetForegroundWindow(hwnd);
        }

        /// <summary>
        /// Queries WMI for network adapter configurations and keeps the hardware address of the
        /// first IP-enabled adapter. Its colon-separated hex pairs are joined and parsed as one
        /// hexadecimal number, and twelve hex digits fit easily within a long.
        /// </summary>
        public static long GetMachineID()
        {
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            String macAddress = String.Empty;
            foreach (ManagementObject mo in moc)
            {
                // Later adapters are still visited so that each management object gets disposed.
                if (macAddress == String.Empty)
                {   // only return MAC Address from first card  
                    if ((bool)mo["IPEnabled"] == true) macAddress = mo["MacAddress"].ToString();
                }

                mo.Dispose();
            }

            macAddress = macAddress.Replace(":", "");
            try
            {
                // With no IP-enabled adapter, the string stays empty, the parse throws, and the
                // method returns 1, as it does for any other parse failure.
                return long.Parse(macAddress, NumberStyles.HexNumber);
            }
            catch (Exception )
            {
                return 1;
            }
        }

        // get the file size (in bytes)
        public static long GetFileSizeBytes(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            // FileInfo.Length throws FileNotFoundException when the file does not exist, and all
            // four size helpers share this behaviour.
            return (fi.Length);
        }

        // get the file size (in kilobytes)
        public static long GetFileSizeKilobytes(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            // Integer division truncates, so a 1536-byte file reports 1 KB.
            return (fi.Length / 1024);
        }

        // get the file size (in megabytes)
        public static long GetFileSizeMegaBytes(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            // 1048576 is 1024 squared, so a file under that size reports 0.
            return (fi.Length / 1048576);
        }

        // get the file size (in gigabytes)
        public static float GetFileSizeGigaBytes(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            // Dividing by a float keeps the fraction, so a file of 536870912 bytes reports 0.5.
            return (fi.Length / 1073741824f);
        }
    }
}
