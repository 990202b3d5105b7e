/*
 * Holds one entry of an ICO directory together with the Icon built from it, or a resized icon made
 * in memory. IconSet fills the raw directory fields while parsing, then repairs them so the bit
 * depth and color count can be used for ordering. The Icon, its handle, and the IsLoaded and
 * IsOriginal flags are managed by IconSet as it builds and resizes images.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ELVAZO.NetworkClient
{
    public class IconImage : IDisposable
    {
        // Width, in pixels, of the image
        internal byte InternalWidth;

        // Height, in pixels, of the image
        internal byte InternalHeight;

        //  Number of colors in image (0 if >=8bpp)
        internal byte ColorCount;

        // Reserved ( must be 0)
        internal byte Reserved;

        // Color Planes
        internal short Planes;

        // Bits per pixel
        internal short BitCount;

        // How many bytes in this resource?
        internal int BytesInRes;

        // Where in the file is this image
        internal int ImageOffset;

        // derives missing header values from the size of the image data
        internal void CheckAndRepairIconHeaderInfo()
        {
            // Runs only when the directory entry omits the depth. It subtracts the 40-byte
            // BITMAPINFOHEADER and the 1-bit AND mask from the data size. It then tries each depth
            // until pixel data plus palette fills the rest exactly, leaving BitCount at 0 if none
            // does.
            if (this.BitCount == 0)
            {
                int imageSize = 0;
                int colorDataSize = this.BytesInRes - Marshal.SizeOf(typeof(NativeMethods.BITMAPINFOHEADER));

                // Mask rows are padded to 32 bits. For a 32x32 entry that is 4 bytes per row, 128
                // bytes in all. Width and Height here come from the directory bytes, because no
                // Icon is built yet.
                int arrayWidth = ((this.Width + 31) & ~31) >> 3;
                int arraySize = arrayWidth * this.Height;

                colorDataSize -= arraySize;

                byte[] bitCountPossibilities = { 1, 4, 8, 16, 24, 32 };

                for (int i = 0; i <= 5; i++)
                {
                    imageSize = (this.Width * bitCountPossibilities[i] + 31 & ~31) >> 3;
                    imageSize *= this.Height;

                    // palette always 4 byte blocks
                    int clrTblSize = bitCountPossibilities[i] <= 8 ? (1 << bitCountPossibilities[i]) * 4 : 0;
                    // Example: a 32x32 entry with BytesInRes 744 leaves 744 - 40 - 128 = 576. At 4
                    // bits, rows are 16 bytes, giving 512 bytes of pixels plus a 64-byte palette,
                    // so BitCount becomes 4.
                    if ((clrTblSize + imageSize) == colorDataSize)
                    {
                        this.BitCount = bitCountPossibilities[i];
                        break;
                    }
                }
            }
            // Below 8 bits the palette size follows from the depth, for example 16 colors for 4
            // bits.
            if (this.BitCount < 8 && this.ColorCount == 0) this.ColorCount = (byte)(1 << this.BitCount);
            if (this.Planes == 0) this.Planes = 1;
        }

        private Icon icon;
        private IntPtr iconHandle;
        private bool isLoaded;
        private bool isOriginal;

        public Icon Icon { get => icon; set => icon = value; }
        public IntPtr IconHandle { get => iconHandle; set => iconHandle = value; }
        public bool IsLoaded { get => isLoaded; set => isLoaded = value; }
        public int Bits
        {
            get { return this.BitCount; }
        }

        public int Width
        {
            get
            {
                if (this.Icon != null)
                {
                    return this.Icon.Width;
                }
                else
                {
                    // Before an Icon is built, the directory byte is used, where 0 stands for 256
                    // pixels.
                    return this.InternalWidth != 0 ? this.InternalWidth : 256;
                }
            }
        }

        public int Height
        {
            get
            {
                if (this.Icon != null)
                {
                    return this.Icon.Height;
                }
                else
                {
                    return this.InternalHeight != 0 ? this.InternalHeight : 256;
                }
            }
        }

        // indicates if this icon was in the original file or was resized
        public bool IsOriginal { get => isOriginal; set => isOriginal = value; }

        /// <summary>
        /// Disposes of image resources in this IconImage
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of image resources in this IconImage
        /// </summary>
        /// <param name="disposing">Called from Dispose() or finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.Icon != null)
                {
                    this.Icon.Dispose();
                    this.Icon = null;
                }

                // IconHandle is set only for icons created by resizing in IconSet. For original
                // entries it is IntPtr.Zero.
                NativeMethods.DestroyIcon(this.IconHandle);
                this.IconHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// IconImage destructor
        /// </summary>
        ~IconImage()
        {
            this.Dispose(true);
        }
    }
}
