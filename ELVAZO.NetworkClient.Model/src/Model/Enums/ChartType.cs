namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Diagrammart (CHT: 1, 2).
    /// </summary>
    public enum ChartType
    {
        VerticalBarchart = 1,
        HorizontalBarchart = 2
    }
}
