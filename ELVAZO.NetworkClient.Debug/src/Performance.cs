using System;
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Debug
{
    internal enum PerformanceEntryType
    {
        UserInputTime,
        Connecting,
        ServerAnswerTimeLogin,
        ReceivingAndCalculatingTimeLogin,
        SendingTime,
        ServerAnswerTime,
        ReceivingAndCalculatingTime,
        InternalCalculationTime,
        ScreenBuildingTime,
        // PerformanceAnalyzerScreen zeigt sie als "Benutzer Eingabezeit"
        LocalOperation = UserInputTime
    }

    internal class PerformanceEntry
    {
        public PerformanceEntry(PerformanceEntryType entryType, TimeSpan time)
        {
            EntryType = entryType;
            Time = time;
        }

        public PerformanceEntryType EntryType { get; private set; }
        public TimeSpan Time { get; private set; }
    }

    /// <summary>
    /// Ein Fenster: von der letzten Benutzereingabe bis zur nächsten (TIME USER_END).
    /// </summary>
    internal class PerformanceScreen
    {
        public PerformanceScreen()
        {
            Entries = new List<PerformanceEntry>();
        }

        public string Name { get; set; }
        public TimeSpan TimestampStart { get; set; }
        public TimeSpan TimestampEnd { get; set; }
        public List<PerformanceEntry> Entries { get; private set; }
    }

    internal class PerformanceSession
    {
        public PerformanceSession()
        {
            Screens = new List<PerformanceScreen>();
        }

        public TimeSpan StartupTime { get; set; }
        public TimeSpan Duration { get; set; }
        public List<PerformanceScreen> Screens { get; private set; }
    }
}
