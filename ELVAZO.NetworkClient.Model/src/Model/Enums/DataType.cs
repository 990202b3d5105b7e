namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Datentyp eines Feldes (FLD: A, N, D, T, H; COL: D, P).
    /// </summary>
    public enum DataType
    {
        Alphanumeric,
        Numeric,
        Date,
        Time,
        Timestamp,
        Html
    }
}
