namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Schaltflächen einer Meldung (BOX: OK, YN, OC, NY, CO, YC, NC, CY).
    /// </summary>
    public enum MessageButtons
    {
        OK,
        YesNo,
        OKCancel,
        NoYes,
        CancelOK,
        YesCancel,
        NoCancel,
        CancelYes
    }
}
