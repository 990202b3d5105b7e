namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The session end server action.
    /// </summary>
    internal class SessionEndServerAction : ServerAction
    {
    }
}
