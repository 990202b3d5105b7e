/*
 * Parses an ICO image directory and produces Icon objects for its entries, either at native size
 * or resized to a requested square size. LoadFile reads the header and one IconImage per directory
 * entry. BuildIcon later copies a single entry's bytes into a one-image ICO in memory and builds
 * the Icon from that. GetIconBySize prefers an exact height match; otherwise it scales the best
 * original through AlphaBitmapFromIcon and SizeIcon and keeps only that one resized entry. Built
 * icons are cached in their IconImage and belong to the set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace ELVAZO.NetworkClient
{
    public class IconSet : IDisposable
    {
        private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Set only by the stream constructor. The set owns that stream, seeks in it for every
        /// BuildIcon, and disposes it in Dispose.
        /// </summary>
        private Stream icoStream;
        /// <summary>
        /// Set only by the file constructor. When it is present, BuildIcon reopens the file instead
        /// of using icoStream.
        /// </summary>
        private string filename;

        private short Reserved;
        private short Type; // needs to be 1
        private short Count; // count and collection of icons
        private List<IconImage> icons;

        private List<IconImage> Icons { get => icons; set => icons = value; }

        /// <summary>
        /// Instantiates a new Icon from a stream
        /// </summary>
        /// <param name="stream">The stream from which to create the icon</param>
        public IconSet(Stream stream)
        {
            this.Icons = new List<IconImage>();
            this.icoStream = stream;
            // The stream must stay open and seekable after construction, because image data is
            // read from it later by offset.
            this.LoadFile(this.icoStream);
        }

        /// <summary>
        /// Instantiates a new Icon from a file.
        /// </summary>
        /// <param name="filename">The full filename, including path</param>
        public IconSet(string filename)
        {
            this.Icons = new List<IconImage>();
            using (Stream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                this.LoadFile(fileStream);
            }

            // Assigned after LoadFile, so the file is closed once the directory is read and is
            // reopened for each build.
            this.filename = filename;
        }

        /// <summary>
        /// Returns a native or interpolated icon of the given size
        /// </summary>
        /// <param name="size">The icon size to return</param>
        /// <returns>An Icon of the given size</returns>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        public Icon GetIconBySize(int size)
        {
            IconImage newIcon = null;

            try
            {
                // An exact match compares height only. It may be an original or the resized entry
                // cached by an earlier call, and among equal heights the higher bit depth wins.
                newIcon = this.Icons
                    .OrderByDescending(x => x.Bits)
                    .FirstOrDefault(x => x.Height == size);

                // Example: originals of 16, 48 and 256 pixels at 32 bits plus 48 at 8 bits, with a
                // request for 24. Ordering by depth, then height, gives 16, 48, 256 at 32 bits,
                // then 48 at 8 bits, and the first one taller than 24 is 48 at 32 bits. If none is
                // taller, the deepest, tallest original is scaled up instead.
                if (newIcon == null)
                {
                    // find next bigger original image, otherwise the biggest one, highest resolution
                    newIcon = this.Icons
                        .Where(l => l.IsOriginal)
                        .OrderByDescending(l => l.Bits)
                        .ThenBy(l => l.Height)
                        .FirstOrDefault(l => l.Height > size) ??
                    this.Icons
                        .Where(l => l.IsOriginal)
                        .OrderByDescending(l => l.Bits)
                        .ThenByDescending(l => l.Height)
                        .FirstOrDefault();

                    // load the source image and resize it
                    if (newIcon != null)
                    {
                        // The source original keeps its built Icon, so later native requests for
                        // it need no rebuild.
                        newIcon.Icon = this.BuildIcon(newIcon);
                        newIcon.IsLoaded = true;
                        newIcon = SizeIcon(size, newIcon);

                        // thx: http://stackoverflow.com/questions/1268379/deleting-from-a-liststring-while-iterating
                        // ToList makes a copy and Action class allows iteration (may not alter list while iterating)
                        this.Icons.Where(x => !x.IsOriginal).ToList().ForEach(a => a.Dispose());
                        // Only one resized entry is kept. The previous one is disposed and
                        // removed, so an Icon a caller got from an earlier resized request is
                        // disposed by a request for another size.
                        this.Icons.RemoveAll(x => !x.IsOriginal);
                        this.Icons.Add(newIcon);
                    }
                }

                if (newIcon != null)
                {
                    if (!newIcon.IsLoaded)
                    {
                        newIcon.Icon = this.BuildIcon(newIcon);
                        newIcon.IsLoaded = true;
                    }

                    return newIcon.Icon;
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or scaling is logged at DEBUG and turned into a null
                // result, just as an empty directory gives null.
                logger.DebugFormatException(ex, "Fehler beim Konvertieren eines Icons, Zielgrösse {0}.", size);
            }

            return null;
        }

        /// <summary>
        /// Returns the biggest available native icon
        /// </summary>        
        /// <returns>An Icon containing the image</returns>
        public Icon GetBiggestNativeIcon()
        {
            // Considers originals only: highest bit depth first, then the largest height. Returns
            // null when the directory had no entries.
            IconImage newIcon = this.Icons
                .Where(l => l.IsOriginal)
                .OrderByDescending(l => l.Bits)
                .ThenByDescending(l => l.Height)
                .FirstOrDefault();

            if (newIcon != null)
            {
                if (!newIcon.IsLoaded)
                {
                    newIcon.Icon = this.BuildIcon(newIcon);
                    newIcon.IsLoaded = true;
                }

                return newIcon.Icon;
            }
            else
            {
                return null;
            }
        }

        private static IconImage SizeIcon(int size, IconImage sourceIcon)
        {
            // The target is always a square 32-bit ARGB canvas of size by size pixels, so the
            // result's width and height both equal size.
            using (Bitmap output = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            {
                using (Graphics graphics = Graphics.FromImage(output))
                {
                    // prep the rendering output
                    graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                    // render the new size
                    using (Bitmap alphaImage = IconSet.AlphaBitmapFromIcon(sourceIcon.Icon.Handle))
                    {
                        // Scales the whole source image to fill the canvas. A null from
                        // AlphaBitmapFromIcon makes DrawImage throw, which GetIconBySize catches.
                        graphics.DrawImage(alphaImage, new Rectangle(0, 0, size, size), 0, 0, alphaImage.Width, alphaImage.Height, GraphicsUnit.Pixel);
                    }

                    // GetHicon creates a new unmanaged icon handle. Because Icon.FromHandle does
                    // not take ownership of the handle, it is stored in the IconImage so its
                    // Dispose can destroy it.
                    IntPtr iconHandle = output.GetHicon();
                    Icon newIcon = Icon.FromHandle(iconHandle);

                    // The source's bit depth is copied, so the resized entry sorts like its source
                    // in later exact-match lookups.
                    return new IconImage() { IconHandle = iconHandle, Icon = newIcon, BitCount = (short)sourceIcon.Bits, IsOriginal = false, IsLoaded = true };
                }
            }
        }

        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private static Bitmap AlphaBitmapFromIcon(IntPtr iconHandle)
        {
            NativeMethods.ICONINFO info;

            // GetIconInfo hands out copies of the icon's color and mask bitmaps, which the caller
            // must delete with DeleteObject.
            if (NativeMethods.GetIconInfo(iconHandle, out info) == 0)
            {
                return null;
            }

            NativeMethods.BITMAP bitmapData;
            if (0 == NativeMethods.GetObjectA(info.hbmColor, Marshal.SizeOf(typeof(NativeMethods.BITMAP)), out bitmapData))
            {
                NativeMethods.DeleteObject(info.hbmColor);
                NativeMethods.DeleteObject(info.hbmMask);
                return null;
            }

            // Below 32 bits there is no alpha to preserve, so the bitmaps are released and GDI+
            // converts the icon directly.
            if (bitmapData.bmBitsPixel != 32)
            {
                // No alpha channel, return the "normal" bitmap
                int deleteRetVal1 = NativeMethods.DeleteObject(info.hbmColor);
                int deleteRetVal2 = NativeMethods.DeleteObject(info.hbmMask);

                if (deleteRetVal1 == 0 || deleteRetVal2 == 0)
                {
                    throw new InvalidOperationException("Could not unload IconSet resources");
                }

                return Bitmap.FromHicon(iconHandle);
            }

            // We have alpha! Get our alpha bitmap
            Bitmap rawBitmapWithAlpha = Image.FromHbitmap(info.hbmColor);
            // Image.FromHbitmap does not carry the alpha channel over. The locked raw pixels are
            // therefore wrapped again below as Format32bppArgb to get the per-pixel alpha back, and
            // copied into a bitmap of its own, because the raw bitmap is released afterwards.
            System.Drawing.Imaging.BitmapData bitmapBitmapData = rawBitmapWithAlpha.LockBits(new Rectangle(0, 0, rawBitmapWithAlpha.Width, rawBitmapWithAlpha.Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, rawBitmapWithAlpha.PixelFormat);

            Bitmap bitmapFinal = null;

            try
            {
                using (Bitmap wrapped = new Bitmap(bitmapBitmapData.Width, bitmapBitmapData.Height, bitmapBitmapData.Stride, System.Drawing.Imaging.PixelFormat.Format32bppArgb, bitmapBitmapData.Scan0))
                {
                    bitmapFinal = new Bitmap(wrapped);
                }
                rawBitmapWithAlpha.UnlockBits(bitmapBitmapData);
                rawBitmapWithAlpha.Dispose();

                int deleteRetVal1 = NativeMethods.DeleteObject(info.hbmColor);
                int deleteRetVal2 = NativeMethods.DeleteObject(info.hbmMask);

                if (deleteRetVal1 == 0 || deleteRetVal2 == 0)
                {
                    throw new InvalidOperationException("Could not unload IconSet resources");
                }

                return bitmapFinal;
            }
            catch (Exception)
            {
                // In case something goes wrong, release the bitmap
                if (bitmapFinal != null)
                {
                    bitmapFinal.Dispose();
                }

                throw;
            }
        }

        /// <summary>
        /// Reads all header information from the stream (including Icon header information)
        /// </summary>
        /// <param name="stream">Stream to read from</param>
        private void LoadFile(Stream stream)
        {
            // /* ICONDIR */
            BinaryReader reader = new BinaryReader(stream);

            // The BinaryReader is not disposed, because that would close the stream the stream
            // constructor keeps for BuildIcon. The header is three little-endian 16-bit values,
            // followed by Count directory entries of 16 bytes each.
            this.Reserved = reader.ReadInt16();

            // 2
            this.Type = reader.ReadInt16();

            // 4
            this.Count = reader.ReadInt16();

            for (int i = 0; i < this.Count; i++)
            {
                IconImage ii = new IconImage();
                ii.InternalWidth = reader.ReadByte();
                ii.InternalHeight = reader.ReadByte();
                ii.ColorCount = reader.ReadByte();
                ii.Reserved = reader.ReadByte();
                ii.Planes = reader.ReadInt16();
                ii.BitCount = reader.ReadInt16();
                ii.BytesInRes = reader.ReadInt32();
                ii.ImageOffset = reader.ReadInt32();
                ii.CheckAndRepairIconHeaderInfo();
                ii.IsOriginal = true;

                this.Icons.Add(ii);
            }
        }

        private Icon BuildIcon(IconImage entry)
        {
            Stream source = this.icoStream;

            // Reload icon if file is available
            if (!string.IsNullOrEmpty(this.filename))
            {
                source = new FileStream(this.filename, FileMode.Open, FileAccess.Read);
            }

            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // header
                    short imageCount = 1;

                    // 22 = header size (6) + icon info size (16)
                    int imageDataOffset = 22;
                    // Writes a one-image ICO in three parts. First comes the 6-byte header with an
                    // image count of 1. Then comes one 16-byte
                    // entry whose data offset is 22. Last come the entry's raw bytes, copied from
                    // ImageOffset in the source.
                    writer.Write(this.Reserved);

                    // 2
                    writer.Write(this.Type);

                    writer.Write(imageCount);

                    // icon info
                    writer.Write(entry.InternalWidth);
                    writer.Write(entry.InternalHeight);
                    writer.Write(entry.ColorCount);
                    writer.Write(entry.Reserved);
                    writer.Write(entry.Planes);
                    writer.Write(entry.BitCount);
                    writer.Write(entry.BytesInRes);
                    writer.Write(imageDataOffset);

                    // icon content
                    byte[] icoData = new byte[entry.BytesInRes];
                    source.Position = entry.ImageOffset;
                    // Read may return less than asked; a truncated entry fails instead of building a corrupt image
                    for (int read = 0, n; read < icoData.Length; read += n)
                        if ((n = source.Read(icoData, read, icoData.Length - read)) == 0) throw new EndOfStreamException();
                    writer.Write(icoData);

                    writer.Flush();

                    stream.Position = 0;
                    // Only a stream opened here is disposed. The stream passed to the constructor
                    // stays open for later builds.
                    if (this.icoStream != source)
                    {
                        source.Dispose();
                    }

                    return new Icon(stream, entry.InternalWidth, entry.InternalHeight);
                }
            }
        }

        public static Bitmap GetBitmapFromIcon(Icon icon)
        {
            return AlphaBitmapFromIcon(icon.Handle);
        }

        /// <summary>
        /// Disposes of image resources in this Icon
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of image resources in this Icon
        /// </summary>
        /// <param name="disposing">Called from Dispose() or finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources: the built icons and resized handles belong to the set
                this.Icons.ForEach(x => x.Dispose());
                this.Icons.Clear();
                // Only the stream supplied to the constructor is owned here. After Dispose the
                // list is empty, so size lookups return null.
                if (this.icoStream != null)
                {
                    this.icoStream.Dispose();
                    this.icoStream = null;
                }
            }
        }

        /// <summary>
        /// IconSet destructor
        /// </summary>
        ~IconSet()
        {
            this.Dispose(true);
        }
    }
}
