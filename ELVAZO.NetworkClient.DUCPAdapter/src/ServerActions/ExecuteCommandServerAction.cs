namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The execute command server action.
    /// </summary>
    internal class ExecuteCommandServerAction : ServerAction
    {
    }
}
