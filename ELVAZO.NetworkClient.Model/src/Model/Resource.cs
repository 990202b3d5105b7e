/*
 * Tracks files cached under a temp folder, with one shared Resource per name kept in a static
 * registry. LoadInfo resolves FullPath from TempPath and Name and reads whether the file exists,
 * its creation time and its length. GetFilename, GetStream and UpdateCache call LoadInfo on first
 * use. UpdateCache writes or deletes the file and sets Status. Setting Status raises StateChanged,
 * and also Reload for NewData or Error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
    public class Resource
    {
        public event EventHandler StateChanged;
        public event EventHandler Reload;

        private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Static and shared by every caller for the process lifetime; entries are added but never
        /// removed.
        /// </summary>
        protected static List<Resource> allResources = new List<Resource>();

        protected Resource()
        {
        }

        public static Resource GetResource(string name)
        {
            return GetResource(name, null);
        }

        public static Resource GetResource(string name, string tempPath)
        {
            // Matches on the exact name. tempPath is used only when the entry is created, so an
            // existing instance keeps its first TempPath even if another path is passed.
            Resource res = (from r in allResources where r.Name == name select r).FirstOrDefault();
            if (res == null)
            {
                res = new Resource();
                res.Name = name;
                res.TempPath = tempPath;
                allResources.Add(res);
            }
            return res;
        }
        public string Name { get; protected set; }

        public string TempPath { get; set; }

        public string FullPath { get; set; }

        public DateTime? Timestamp { get; set; }

        public long? Length { get; protected set; }

        private AsyncResourceStatus status = AsyncResourceStatus.None;

        public bool HasBeenUpdatedInThisSession { get; set; }

        public string Origin { get; set; }

        public AsyncResourceStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                // Events fire on every assignment, even when the value is unchanged. StateChanged
                // always comes before Reload.
                status = value;
                OnStateChanged();

                if (status == AsyncResourceStatus.NewData
                  || status == AsyncResourceStatus.Error)
                {
                    OnReload();
                }
            }
        }

        public bool exists = false;
        public bool Exists
        {
            get
            {
                return exists;
            }
            set
            {
                this.exists = value;
                // Clearing Exists clears Timestamp too, but Length and FullPath keep their old
                // values.
                if (!exists)
                {
                    this.Timestamp = null;
                }

            }
        }

        protected virtual void OnStateChanged()
        {
            if (StateChanged != null)
                StateChanged(this, EventArgs.Empty);
        }

        protected virtual void OnReload()
        {
            if (Reload != null)
                Reload(this, EventArgs.Empty);
        }

        public void LoadInfo()
        {
            // Without a TempPath nothing is resolved, and FullPath stays as it was, null if it was
            // never set.
            if (!String.IsNullOrEmpty(this.TempPath))
            {
                string path = this.Name;
                // The leading slash is stripped because Path.Combine returns a rooted second
                // argument unchanged. For example, TempPath "C:\cache" with Name "/img/a.png"
                // becomes "C:\cache\img/a.png" instead of "/img/a.png".
                if (path.StartsWith("/"))
                {
                    path = path.Substring(1);
                }
                this.FullPath = Path.Combine(TempPath, path);
                this.Exists = File.Exists(this.FullPath);
                if (this.Exists)
                {
                    try
                    {
                        var fileInfo = new FileInfo(this.FullPath);
                        // The creation time acts as the cache timestamp; UpdateCache can set it
                        // from the server value.
                        this.Timestamp = fileInfo.CreationTime;
                        this.Length = fileInfo.Length;
                    }
                    catch (Exception exc)
                    {
                        logger.DebugFormatException(exc, "Datei im Cache '{0}' ist fehlerhaft.", this.Name);
                        File.Delete(this.FullPath);
                        this.Exists = false;
                    }
                }
            }
        }

        public string GetFilename()
        {
            if (String.IsNullOrEmpty(this.FullPath))
            {
                // Can still return null when TempPath is empty.
                LoadInfo();
            }
            return FullPath;
        }

        public Stream GetStream()
        {
            if (String.IsNullOrEmpty(this.FullPath))
            {
                LoadInfo();
            }

            if (this.Exists)
            {
                try
                {
                    // The caller owns and must dispose the stream. FileShare.Read lets other
                    // readers open the file at the same time.
                    return new FileStream(this.FullPath, FileMode.Open, FileAccess.Read, FileShare.Read);
                }
                catch (Exception exc)
                {
                    logger.DebugFormatException(exc, "Datei im Cache '{0}' ist fehlerhaft.", this.Name);
                    this.Exists = false;
                    this.Status = AsyncResourceStatus.Error;
                }
            }
            // Null means the file is missing, could not be opened, or the path was never resolved.
            return null;
        }

        public void UpdateCache(byte[] data)
        {
            UpdateCache(data, null);
        }

        public void UpdateCache(byte[] data, DateTime? newTimestamp)
        {
            if (String.IsNullOrEmpty(this.FullPath))
            {
                LoadInfo();
            }

            // Null data removes the cached copy. Status becomes Error only if a file existed and
            // was deleted.
            if (data == null)
            {
                // Delete local cached file, if there is no data for this resource on the server
                if (this.Exists)
                {
                    try
                    {
                        File.Delete(this.FullPath);
                        this.Exists = false;
                        this.Status = AsyncResourceStatus.Error;
                    }
                    catch (Exception exc)
                    {
                        logger.DebugFormatException(exc, "Eine Datei konnte nicht aus dem Cache gelöscht werden. '{0}'", this.Name);
                    }
                }
            }
            else
            {
                try
                {
                    // With no TempPath, FullPath is null and the write fails inside this try,
                    // which only logs.
                    var fullPath = this.FullPath;
                    var dirPath = Path.GetDirectoryName(fullPath);
                    if (!Directory.Exists(dirPath))
                        Directory.CreateDirectory(dirPath);

                    // FileMode.Create truncates any existing file, so old contents never remain
                    // past the new length.
                    using (var fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
                    {
                        fs.Write(data, 0, data.Length);
                    }

                    if (newTimestamp.HasValue)
                    {
                        var fi = new FileInfo(fullPath);
                        // Set after the write is complete so the timestamp stays as given.
                        // LoadInfo then reads it back into Timestamp.
                        fi.CreationTime = newTimestamp.Value;
                    }

                    this.LoadInfo();

                    // NewData also raises Reload, so listeners reload after the file and its info
                    // are current.
                    this.Status = AsyncResourceStatus.NewData;
                }
                catch (Exception exc)
                {
                    // On failure the error is only logged, and Status and the other properties
                    // keep their previous values.
                    logger.DebugFormatException(exc, "Eine Datei konnte nicht in den Cache geschrieben werden. '{0}'", this.Name);
                }
            }
        }
    }
}
