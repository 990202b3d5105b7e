namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Funktion, die einen Link in einem im Client konfigurierten Browser aufruft
    /// </summary>
    public class ScreenFunctionImageWeblink : ScreenFunction
    {
        /// <summary>
        /// Aufzurufender Weblink
        /// </summary>
        public string Link { get; set; }

        public ScreenFunctionImageWeblink()
        {
            IsPopup = true;
            Text = "Weblink öffnen...";
            Icon = ResourceIcon.CoreHypertext;
        }
    }
}
