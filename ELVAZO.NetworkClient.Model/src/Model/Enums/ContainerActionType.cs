namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Blättern im Container (FKT NEXT/PREV).
    /// </summary>
    public enum ContainerActionType
    {
        Next,
        Previous
    }
}
