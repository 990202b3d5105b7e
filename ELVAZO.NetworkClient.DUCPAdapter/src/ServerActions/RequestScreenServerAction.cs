namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The request screen server action.
    /// </summary>
    internal class RequestScreenServerAction : ServerAction
    {
    }
}
