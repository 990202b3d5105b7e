namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Ausrichtung eines Designer-Elements; der Wert ist das Zeichen aus dem Telegramm (CEM/CED).
    /// </summary>
    public enum ScreenCanvasFieldAlignment
    {
        Links = 'L',
        Rechts = 'R',
        Vorzeichen = 'V',
        OnRightWithoutBracket = Rechts,
        OnRightWithBracket = Vorzeichen
    }
}
