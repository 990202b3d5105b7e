namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Ladezustand einer asynchron geladenen Resource.
    /// </summary>
    public enum AsyncResourceStatus
    {
        None,
        NewData,
        Error
    }
}
