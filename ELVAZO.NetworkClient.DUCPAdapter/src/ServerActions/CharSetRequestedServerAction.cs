namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The char set requested server action.
    /// </summary>
    internal class CharSetRequestedServerAction : ServerAction
    {
    }
}
