namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Startart eines Programms; der Zahlenwert wird im EXR-Telegramm gesendet.
    /// </summary>
    public enum ProgramStartType : short
    {
        Normal = 0
    }
}
