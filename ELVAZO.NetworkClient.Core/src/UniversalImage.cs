/*
 * Holds either a bitmap image or an icon set loaded from a file, and reports the size of whichever
 * is held. SetData picks the loader. Each loader first disposes the current content, so at most
 * one of Image and Icon is set after a load.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

namespace ELVAZO.NetworkClient
{
    public class UniversalImage : System.IDisposable
    {
        private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string filename = null;
        private Image image;
        private IconSet icon;

        public Image Image { get => image; set => image = value; }
        public IconSet Icon { get => icon; set => icon = value; }
        /// <summary>
        /// Each access asks the IconSet again, but the built Icon is cached in its entry, so only
        /// the first access reads the file.
        /// </summary>
        public Icon BiggestIcon
        {
            get
            {
                if (this.Icon != null)
                {
                    return this.Icon.GetBiggestNativeIcon();
                }
                else
                {
                    return null;
                }
            }
        }

        // Gets the width of the image/icon
        public int Width
        {
            get
            {
                // An image takes precedence over an icon. With neither loaded, the size is 0.
                if (this.Image != null)
                {
                    return this.Image.Width;
                }
                else if (this.BiggestIcon != null)
                {
                    return this.BiggestIcon.Width;
                }
                else
                {
                    return 0;
                }
            }
        }

        // Gets the height of the image/icon
        public int Height
        {
            get
            {
                if (this.Image != null)
                {
                    return this.Image.Height;
                }
                else if (this.BiggestIcon != null)
                {
                    return this.BiggestIcon.Height;
                }
                else
                {
                    return 0;
                }
            }
        }


        /// <summary>
        /// Sets an image or icon source file into UniversalImage container
        /// </summary>
        /// <param name="filename">Full filename of image or icon</param>
        /// <param name="icon">True of file should be interpreted as icon, false if it should be a normal image</param>
        public void SetData(string filename, bool icon)
        {
            // True loads the file as an ICO through IconSet; false uses GDI+ image decoding.
            if (icon)
            {
                this.SetIcon(filename);
            }
            else
            {
                this.SetImage(filename);
            }
        }

        private void SetIcon(string filename)
        {
            // Clears the previous image or icon before loading. If the constructor below throws,
            // the container is left empty rather than holding the old content.
            this.Dispose(true);

            this.filename = filename;
            // The file is opened here to read the directory, and it is reopened whenever an icon
            // is built.
            this.Icon = new IconSet(filename);
        }

        private void SetImage(string filename)
        {
            this.Dispose(true);

            // FileShare.Read lets other readers open the file while it is being read. GDI+ reads the
            // image's stream for as long as the image lives, so it gets a copy in memory, not the file.
            using (Stream s = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                MemoryStream copy = new MemoryStream();
                s.CopyTo(copy);
                copy.Position = 0;
                this.Image = Image.FromStream(copy);
            }
        }
        #region Dispose
        /// <summary>
        /// Disposes of image resources in this UniversalImage
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of image resources in this UniversalImage
        /// </summary>
        /// <param name="disposing">Called from Dispose() or finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            // Both references are nulled after disposal, so repeated calls do nothing and the
            // container can be loaded again with SetData.
            if (disposing)
            {
                if (this.Icon != null)
                {
                    this.Icon.Dispose();
                    this.Icon = null;
                }

                if (this.Image != null)
                {
                    this.Image.Dispose();
                    this.Image = null;
                }
            }
        }

        /// <summary>
        /// UniversalImage destructor
        /// </summary>
        ~UniversalImage()
        {
            this.Dispose(true);
        }
        #endregion
    }
}
