namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The base class of all server actions.
    /// </summary>
    internal abstract class ServerAction
    {
    }
}
