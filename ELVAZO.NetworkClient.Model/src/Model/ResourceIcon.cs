using System;
using System.Linq;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Stellt ein Icon zur Verfügung.
    /// </summary>
    public class ResourceIcon : Resource
    {
        /// <summary>
        /// Icon-Nummern der klientseitigen Funktionen (gleiche Nummerierung wie FKT/POP, ausserhalb der Servernummern).
        /// </summary>
        public const short CoreHypertext = 9001;
        public const short CoreBitmap = 9002;
        public const short CoreFileopen = 9003;
        public const short CoreFilesave = 9004;
        public const short UserInteractionDate = 9005;
        /// <summary>
        /// Rufe Bilddaten für das Icon ab.
        /// </summary>
        public IconSet Data
        {
            get
            {
                if (data == null)
                {
                    LoadIcon();
                }
                return data;
            }
        }
        /// <summary>
        /// Erstellt ein neues Icon Resource Objekt.
        /// </summary>
        /// <param name="name">Der Name des Objekts.</param>
        /// <returns>Die Resource</returns>
        public static ResourceIcon GetResource(string name)
        {
            return GetResource(name, null);
        }
        /// <summary>
        /// Erstellt ein neues Icon Resource Objekt in einem bestimmten Ordner.
        /// </summary>
        /// <param name="name">Der Name des Objekts.</param>
        /// <param name="tempPath">Die auszulagernden Cachedaten.</param>
        /// <returns>Die Resource</returns>
        public static ResourceIcon GetResource(string name, string tempPath)
        {
            ResourceIcon icon = allResources.FirstOrDefault(x => x.Name == name) as ResourceIcon;
            if (icon == null)
            {
                icon = new ResourceIcon();
                icon.Name = name;
                icon.TempPath = tempPath;
                allResources.Add(icon);
            }
            return icon;
        }
        protected override void OnReload()
        {
            if (data != null)
            {
                data.Dispose();
            }
            data = null;
            base.OnReload();
        }
        private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);
        private IconSet data = null;
        private void LoadIcon()
        {
            if (Exists)
            {
                try
                {
                    data = new IconSet(GetFilename());
                }
                catch (Exception ex)
                {
                    logger.DebugFormatException(ex, "Icon im Cache '{0}' ist fehlerhaft.", Name);
                    Exists = false;
                    Status = Enums.AsyncResourceStatus.Error;
                }
            }
        }
    }
}
