namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The save config server action.
    /// </summary>
    internal class SaveConfigServerAction : ServerAction
    {
    }
}
