using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ELVAZO.NetworkClient.Debug
{
    internal static class ElvazoSessionReader
    {
        /// <summary>
        /// Die neuesten 1000 Logs des Ordners, das neueste zuerst.
        /// </summary>
        public static List<ElvazoSession> GetLast1000Sessions(string logPath)
        {
            string path = Environment.ExpandEnvironmentVariables(logPath);
            Directory.CreateDirectory(path);    // bevor der Client das erste Log schreibt
            return Directory.GetFiles(path, "TelnoNo_*.log").OrderByDescending(x => Path.GetFileName(x)).Take(1000).Select(x => new ElvazoSession(x)).ToList();
        }
    }
}
