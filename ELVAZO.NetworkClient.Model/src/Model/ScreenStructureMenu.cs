namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Virtuelle Struktur zur Repräsentation des ELVAZO-Programmmenüs
    /// </summary>
    public class ScreenStructureMenu : ScreenStructure
    {
        /// <summary>
        /// Wenn <c>true</c> ist das Fenster für das Model.ProgramLayout
        /// registriert.
        /// </summary>
        public bool IsRegistered { get; set; }

        public ScreenStructureMenu()
        {
            ProgramName = "ELVAZO";
            ProgramTitle = "ELVAZO Menu";
            MaskName = "ELVAZO Menu";
            CanClose = true;
        }

        /// <summary>
        /// Icon für dieses Screen
        /// </summary>
        /// <remarks>
        /// Ist ein eigenes Icon vorhanden, wird dieses geliefert, sonst das Icon der Basisstruktur.
        /// </remarks>
        public override ResourceIcon Icon
        {
            get
            {
                if (CustomIcon != null && CustomIcon.Exists)
                    return CustomIcon;
                return base.Icon;
            }
            set
            {
                base.Icon = value;
            }
        }
    }
}
