namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Antwort des Benutzers auf eine Meldung.
    /// </summary>
    public enum MessageAnswer
    {
        OK,
        Cancel,
        Yes,
        No
    }
}
