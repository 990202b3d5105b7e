/*
 * Declares the Win32 structures and GDI and user32 functions that IconSet and IconImage use to
 * inspect icon bitmaps and release icon resources.
 */
using System;
using System.Runtime.InteropServices;

namespace ELVAZO.NetworkClient
{
    internal static class NativeMethods
    {
        #region stuff
        // Make a temp-bitmap struct - same definition as the wingdi.h BITMAP
        public struct BITMAP
        {
            public int bmType;
            public int bmWidth;
            public int bmHeight;
            public int bmWidthBytes;
            public short bmPlanes;
            /// <summary>
            /// IconSet compares bmBitsPixel with 32 to decide whether the color bitmap carries
            /// alpha.
            /// </summary>
            public short bmBitsPixel;
            public IntPtr bmBits;
        }

        // Bitmap information header
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        public struct BITMAPINFOHEADER
        {
            /// <summary>
            /// Only the structure's size is used, by IconImage, where it counts as 40 bytes.
            /// </summary>
            public uint biSize;
            public uint biWidth;
            public uint biHeight;
            public ushort biPlanes;
            public ushort biBitCount;
            public Int32 biCompression;
            public uint biSizeImage;
            public Int32 biXPelsPerMeter;
            public Int32 biYPelsPerMeter;
            public uint biClrUsed;
            public uint biClrImportant;
        }

        // Icon-information structure
        public struct ICONINFO
        {
            public int fIcon;
            public int xHotspot;
            public int yHotspot;
            /// <summary>
            /// GetIconInfo returns both bitmaps as new objects, which IconSet releases with
            /// DeleteObject.
            /// </summary>
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }
        #endregion
        #region imports

        /// <summary>
        /// Returns 0 on failure, which IconSet treats as no bitmap being available.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "GetObjectA", SetLastError = true)]
        public static extern int GetObjectA(IntPtr hObject, int nCount, out BITMAP lpvObject);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject", CharSet = CharSet.Auto)]
        public static extern int DeleteObject(IntPtr hObject);

        [DllImport("user32", EntryPoint = "GetIconInfo")]
        public static extern int GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);

        /// <summary>
        /// Frees icon handles created by Bitmap.GetHicon in IconSet's resizing path.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "DestroyIcon")]
        public static extern bool DestroyIcon(IntPtr hIcon);

        #endregion
    }
}
