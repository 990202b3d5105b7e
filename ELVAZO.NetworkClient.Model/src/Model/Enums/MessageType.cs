namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Art einer Meldung (BOX: I, W, E, Q; Hint nur im Client).
    /// </summary>
    public enum MessageType
    {
        Information,
        Warning,
        Error,
        Question,
        Hint
    }
}
