namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Klientseitiger Farbwähler im Stil Windows:GDI
    /// </summary>
    public class ScreenFunctionSearchColor : ScreenFunctionSearch
    {
        public ScreenFunctionSearchColor()
        {
            IsPopup = true;
            Text = "Farbe auswählen...";
            Icon = ResourceIcon.CoreBitmap;
        }
    }
}
