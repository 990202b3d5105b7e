namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Einstellungen eines Designer-Elements anzeigen (CES).
    /// </summary>
    public class ShowDesignerElementSettingsPageAction : ScreenAction
    {
        public int ScreenCanvasFieldIndex { get; set; }
    }
}
