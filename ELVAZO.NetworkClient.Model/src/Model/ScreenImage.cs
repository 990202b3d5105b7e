namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Einfach Bild-Darstellung: entweder Größe > 0 && Image ist null, oder umgekehrt.
    /// </summary>
    public class ScreenImage : ScreenElement
    {
        /// <summary>
        /// Kantenlänge des Bildes in Pixel
        /// </summary>
        public int Size { get; set; }
        /// <summary>
        /// Bilddatei
        /// </summary>
        public ResourceMultiSizeImage Image { get; set; }

        /// <summary>
        /// Wenn <c>true</c>, wird das Bild auf dem Client durch die internen Images geladen.
        /// </summary>
        public bool IfsImage { get { return Size > 0; } }
    }
}
