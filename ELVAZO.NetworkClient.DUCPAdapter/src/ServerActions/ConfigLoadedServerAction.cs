namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The config loaded server action.
    /// </summary>
    internal class ConfigLoadedServerAction : ServerAction
    {
    }
}
