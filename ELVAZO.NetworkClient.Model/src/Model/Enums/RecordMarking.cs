namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Markierung eines gewählten Satzes; der Zahlenwert wird im REC-Telegramm gesendet.
    /// </summary>
    public enum RecordMarking
    {
        None = 0,
        Marked = 1
    }
}
