namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The request messagebox server action.
    /// </summary>
    internal class RequestMessageboxServerAction : ServerAction
    {
    }
}
