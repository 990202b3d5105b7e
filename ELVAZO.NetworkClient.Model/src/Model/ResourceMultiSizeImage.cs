/*
 * Loads an image from its cache file on first use and serves copies scaled down to requested
 * sizes. GetImage returns a stored copy, or the original when it already fits; otherwise it queues
 * one background resize and returns null. The resize reuses a PNG variant from the temp cache when
 * its timestamp matches, and otherwise builds one through Converter or ConvertImage and saves it.
 * GetResource keeps one instance per name in the shared allResources list. Reloading discards all
 * scaled copies and the original, and an Error status deletes the size variant files stored next
 * to the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.Threading;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Stellt statische oder bewegte Bilder zur Verfügung.
    /// </summary>
    public sealed class ResourceMultiSizeImage : Resource
    {
        /// <summary>
        /// Stellt das Originalbild zur Verfügung. Nur für Controls mit fester Größe verwenden.
        /// </summary>
        public UniversalImage OriginalImage
        {
            get
            {
                // Loaded on first access. If LoadImage is already running on another thread, it
                // returns at once, so this getter can still return null.
                if (originalImage == null)
                {
                    LoadImage();
                }
                return originalImage;
            }
        }
        /// <summary>
        /// Steuert ob das Bild auf der Serverseite skaliert werden kann oder nicht.
        /// </summary>
        public bool IsIcon
        {
            get
            {
                // Same case-sensitive suffix test that LoadImage passes to SetData.
                return Name.EndsWith(".ico");
            }
        }
        /// <summary>
        /// Der Image konverter, der vom Client genutzt wird.
        /// </summary>
        public static IManager Converter { get; set; }

        public static ResourceMultiSizeImage GetResource(string name)
        {
            return GetResource(name, null);
        }
        public static ResourceMultiSizeImage GetResource(string name, string tempPath)
        {

            // Looks up by exact name. If an entry with this name exists but is another Resource
            // type, the cast yields null and a second entry is added.
            ResourceMultiSizeImage img = allResources.FirstOrDefault(x => x.Name == name) as ResourceMultiSizeImage;
            if (img == null)
            {
                img = new ResourceMultiSizeImage();
                img.Name = name;
                // tempPath only applies when the instance is created. A later call with another
                // path returns the existing instance unchanged.
                img.TempPath = tempPath;
                allResources.Add(img);
                logger.DebugFormat("Multisize Image Resource '{0}' erstellt.", name);
            }
            return img;
        }
        protected override void OnReload()
        {
            // LoadImage disposes every scaled copy and re-reads the original, so no size computed
            // from the old file is served after a reload.
            LoadImage();
            base.OnReload();
        }
        protected override void OnStateChanged()
        {
            base.OnStateChanged();
            if(Status == Enums.AsyncResourceStatus.Error){
                try
                {
                    // Matches the names built by ImageFilePath. For example, "logo.png" gives
                    // "logo.png_*x*.png", which matches "logo.png_32x32.png". Failures while
                    // deleting are ignored.
                    var delPattern = Path.GetFileName(FullPath) + "_*x*.png";
                    foreach (string file in Directory.EnumerateFiles(Path.GetDirectoryName(FullPath), delPattern))
                    {
                        File.Delete(file);
                    }
                }
                catch (Exception)
                {
                }                
            }
        }
        public Image GetImage(int width, int height)
        {
            // Any negative dimension returns null without touching the cache.
            if (Math.Min(width, height) < 0)
            {
                //Quickies- Animation
                return null;
            }
            // Only one resize runs at a time. A request for any size during a resize gets null,
            // and the caller has to ask again later.
            if (isResizing)
            {
                //Bildberechnung läuft bereits
                return null;
            }
            if (isLoading > 0)
            {
                //wird grade geladen
                return null;
            }                
            

            // Only an exact width and height match counts. A 32x32 copy is not reused for 32x31.
            Image img = convertedImages.Where(x => x.Key.Width == width && x.Key.Height == height).Select(x => x.Value).FirstOrDefault();
            if (img != null)
            {
                return img;
            }
            // Reading OriginalImage here may trigger LoadImage.
            if (Exists && OriginalImage != null)
            {
                // Images are never enlarged. A 16x16 original asked for at 32x32 is returned as
                // is, while a request for 32x8 queues a resize.
                if(originalWidth <= width && originalHeight <= height){ 
                    return originalImage.Image;
                }
                //bild berechnen
                img = null;                
                isResizing = true;
                // Returns null for now. Once GetImageAsync has stored the copy, a later call finds
                // it in convertedImages.
                ThreadPool.QueueUserWorkItem(GetImageAsync, new Size(width, height));
            }
            return null;
        }
        private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        public UniversalImage originalImage = null;
        private int originalWidth = 0;
        private int originalHeight = 0;        
        private Dictionary<Size, Image> convertedImages = new Dictionary<Size, Image>();
        private bool isResizing = false;
        private void GetImageAsync(object o)
        {
            try
            {
                Size size = (Size)o;
                PrepareImage(size.Width, size.Height);
            }
            catch (Exception ex)
            {
                logger.DebugFormatException(ex, "Resize Image '{0}' fehlerhaft", Name);
                Exists = false;
                Status = Enums.AsyncResourceStatus.Error;
            }
            // Cleared on both success and failure. base.OnReload is called rather than this
            // class's override, so LoadImage does not run again and the new copy is kept.
            isResizing = false;
            base.OnReload();
        }
        private void PrepareImage(int width, int height)
        {
            Resource cachedFile = LoadImageResource(width, height);
            // A cached variant is only trusted when its timestamp equals the original's. A changed
            // original therefore forces a new resize.
            if (cachedFile.Exists && cachedFile.Timestamp == Timestamp)
            {
                using (Stream s = cachedFile.GetStream())
                using (Image cached = Image.FromStream(s))
                {
                    convertedImages.Add(new Size(width, height), new Bitmap(cached));
                }
                logger.DebugFormat("Image from cache '{0}'", Name);
                return;
            }

            logger.DebugFormat("Resize Image '{0}'", Name);
            if (Converter != null)
            {
                // The converter writes the scaled file to cachedFile.FullPath. LoadInfo refreshes
                // the resource's information before the file is read back.
                Converter.ConvertIcon(FullPath, cachedFile.FullPath, Timestamp, width, height, originalWidth, originalHeight);
                cachedFile.LoadInfo();
                using (Stream s = cachedFile.GetStream())
                using (Image cached = Image.FromStream(s))
                {
                    convertedImages.Add(new Size(width, height), new Bitmap(cached));
                }
            }
            else
            {
                    // The in-process fallback stores the result as a PNG stamped with the
                    // original's Timestamp, so the next PrepareImage for this size reads it from
                    // the cache.
                    Image img = ConvertImage(OriginalImage.Image, width, height, originalWidth, originalHeight, true);
                    convertedImages.Add(new Size(width, height), img);
                    SaveImageResource(cachedFile, img);
            }
            logger.DebugFormat("Resize Image '{0}' finished", Name);
        }
        private Resource LoadImageResource(int width, int height)
        {
            string newPath = ImageFilePath(FullPath, width, height);
            // Only the file name of the derived path is used, looked up under this resource's
            // TempPath.
            Resource cachedFile = Resource.GetResource(Path.GetFileName(newPath), TempPath);
            cachedFile.LoadInfo();
            return cachedFile;
        }
        private void SaveImageResource(Resource resource, Image image)
        {
            //save
            using (MemoryStream s = new MemoryStream())
            {
                image.Save(s, System.Drawing.Imaging.ImageFormat.Png);
                resource.UpdateCache(s.ToArray(), Timestamp);
            }            
        }
        /// <summary>
        /// Scales to fit inside width by height while keeping the aspect ratio, never above 1. For
        /// a 200x100 original asked for at 50x50, scaleW is 0.25, scaleH is 0.5, and the result is
        /// 50x25. If a side truncates to 0, for example a 1000x1 original at scale 0.5, null is
        /// returned.
        /// </summary>
        public static Image ConvertImage(Image image, int width, int height, int originalWidth, int originalHeight, bool quality)
        {
            //Seitenverhältnis muss immer gewahrt bleiben
            //Bild darf nur verkleinert nicht vergrößert werden
            //berechne minimalen skalierungsfaktor
            float scaleW = Math.Min((float)width / originalWidth, 1);
            float scaleH = Math.Min((float)height / originalHeight, 1);

            float scale = Math.Min(scaleW, scaleH);

            //scaliere physikalische maße
            int imageWidth = (int)(originalWidth * scale);
            int imageHeight = (int)(originalHeight * scale);
            if (imageWidth > 0 && imageHeight > 0)
            {
                Bitmap resultImage = new Bitmap(imageWidth, imageHeight);
                using (Graphics g = Graphics.FromImage(resultImage))
                {                    
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                    g.DrawImage(image, new Rectangle(0, 0, imageWidth, imageHeight));
                }
                return resultImage;
            }
            return null;
        }
        public static string ImageFilePath(string originalPath, int width, int height)
        {
            // Builds the variant name next to the original. "cache/logo.png" at 32x16 becomes
            // "cache/logo.png_32x16.png".
            return Path.Combine(Path.GetDirectoryName(originalPath), Path.GetFileName(originalPath) + "_" + width + "x" + height + ".png");
        }
        private int isLoading = 0;
        private void LoadImage()
        {
            // Only the thread that switches isLoading from 0 to 1 does the work. Concurrent
            // callers return immediately without waiting.
            if (Interlocked.Exchange(ref isLoading, 1) == 0)
            {
                try
                {
                    // Disposes images that GetImage may already have returned to callers.
                    foreach (Image converted in convertedImages.Values)
                    {
                        converted.Dispose();
                    }
                    convertedImages.Clear();
                    if (originalImage != null)
                    {
                        originalImage.Dispose();
                        originalImage = null;
                    }
                    
                    // If the resource does not exist, originalImage stays null, and GetImage keeps
                    // returning null.
                    UniversalImage img;
                    // create
                    if (Exists)
                    {
                        //Load Image for the Cache
                        img = new UniversalImage();
                        // The flag is true for ".ico" names, the same test as IsIcon.
                        img.SetData(GetFilename(), Name.EndsWith(".ico"));
                        originalWidth = img.Width;
                        originalHeight = img.Height;
                        originalImage = img;

                    }
                }
                catch (Exception ex)
                {
                    // Any load failure marks the resource as missing with status Error. The
                    // finally block then reopens LoadImage for later calls.
                    logger.DebugFormatException(ex, "Image '{0}' fehlerhaft", Name);
                    Exists = false;
                    Status = Enums.AsyncResourceStatus.Error;
                }
                finally
                {
                    Interlocked.Exchange(ref isLoading, 0);
                }
            }
        }
    }
}
