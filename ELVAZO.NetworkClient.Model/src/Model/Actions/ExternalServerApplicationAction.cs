/*
 * Holds three writable settings with no logic: program name, start type and list function; the
 * start type defaults to Normal, its zero value.
 */
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Externe Serveranwendung starten (EXR).
    /// </summary>
    public class ExternalServerApplicationAction : ScreenAction
    {
        public string ProgramName { get; set; }
        public ProgramStartType StartType { get; set; }
        public string ListFunction { get; set; }
    }
}
