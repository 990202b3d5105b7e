/*
 * One service instance, shared by all clients and called concurrently, keeps the logged-on
 * sessions of this computer, at most one per process id. It also converts image and icon files to
 * PNG at a requested size. Sessions of exited processes are pruned whenever the list is read.
 */
namespace ELVAZO.NetworkClient.Resources
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using ELVAZO.NetworkClient.Model;

    /// <summary>
    /// Der Sessionmanager (/manager): kennt die laufenden Sitzungen dieses Rechners und skaliert Bilder und Icons für die Clients.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    public class Manager : IManager
    {
        /// <summary>
        /// Every access locks this list, because ConcurrencyMode.Multiple lets calls run at once on
        /// the single instance.
        /// </summary>
        private readonly List<SessionInfo> sessions = new List<SessionInfo>();

        public void Ping()
        {
        }

        public bool RegisterInstance(SessionInfo sessionInfo)
        {
            lock (sessions)
            {
                // Replaces any earlier entry of the same process; if the id names no running
                // process, GetProcessById throws after the old entry was removed.
                sessions.RemoveAll(x => x.ProcessId == sessionInfo.ProcessId);
                sessionInfo.SetProcess(Process.GetProcessById(sessionInfo.ProcessId));
                sessions.Add(sessionInfo);
            }

            return true;
        }

        public void RemoveInstance(SessionInfo sessionInfo)
        {
            lock (sessions)
            {
                sessions.RemoveAll(x => x.ProcessId == sessionInfo.ProcessId);
            }
        }

        public SessionInfo[] GetAllInstances()
        {
            lock (sessions)
            {
                // Sitzungen, deren Prozess ohne Abmeldung beendet wurde, fallen weg
                sessions.RemoveAll(x => x.Process.HasExited);
                // Returns a copy, so callers do not see later changes.
                return sessions.ToArray();
            }
        }

        public SessionInfo GetInstanceByPid(int pid)
        {
            return GetAllInstances().FirstOrDefault(x => x.ProcessId == pid);
        }

        public void ConvertIcon(string originalPath, string newPath, DateTime? timestamp, int width, int height, int originalWidth, int originalHeight)
        {
            using (var original = new UniversalImage())
            {
                // Files ending in .ico (case-sensitive) load as icons; their largest size is used
                // when no plain image exists.
                original.SetData(originalPath, originalPath.EndsWith(".ico"));
                using (var image = original.Image ?? original.BiggestIcon.ToBitmap())
                using (var converted = ResourceMultiSizeImage.ConvertImage(image, width, height, originalWidth, originalHeight, true))
                {
                    converted.Save(newPath, ImageFormat.Png);
                }
            }

            if (timestamp.HasValue)
            {
                File.SetCreationTime(newPath, timestamp.Value);
            }
        }
    }
}
