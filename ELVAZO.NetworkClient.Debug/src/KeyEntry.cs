using System;

namespace ELVAZO.NetworkClient.Debug
{
    /// <summary>
    /// Ein KEY-Eintrag des Logs, Stamp ist die Zeit seit dem Start des Clients (%r).
    /// </summary>
    internal class KeyEntry
    {
        public TimeSpan Stamp { get; set; }
        public string Text { get; set; }
    }
}
