/*
 * Loads a Windows shell stock icon as a WPF ImageSource. GetIcon asks Shell32 for a native icon
 * handle and converts it into a bitmap source. It then frees the handle in a finally block, so the
 * handle is released even when the conversion throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Velvenor.NetCim6.Setup.UI {

    public class IconHelper {

        [DllImport("Shell32.dll", CharSet = CharSet.Unicode, SetLastError = false, ExactSpelling = true)]
        private static extern int SHGetStockIconInfo(StockIconIdentifier identifier, StockIconOptions flags, ref StockIconInfo info);

        [DllImport("User32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// Mirrors the native stock icon info layout. Sequential Unicode layout and the fixed-size
        /// inline path buffer must match it for the native call to fill the fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StockIconInfo {
            public UInt32 StuctureSize;
            public IntPtr Handle;
            public Int32 ImageIndex;
            public Int32 Identifier;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public String Path;
        }

        public static System.Windows.Media.ImageSource GetIcon(StockIconIdentifier icon) {
            var info = new StockIconInfo();
            // The native call expects the size field to hold the struct's marshalled size, so it
            // is set before the call.
            info.StuctureSize = (uint)Marshal.SizeOf(typeof(StockIconInfo));

            // Only the handle option is requested, so Handle is the one field this method relies
            // on.
            SHGetStockIconInfo(icon, StockIconOptions.Handle, ref info);
            var iconHandle = info.Handle;
            System.Windows.Media.ImageSource source = null;
            try {
                source = Imaging.CreateBitmapSourceFromHIcon(iconHandle, Int32Rect.Empty, null);
            }
            finally {
                DestroyIcon(iconHandle);
            }

            return source;
        }

    }

}
