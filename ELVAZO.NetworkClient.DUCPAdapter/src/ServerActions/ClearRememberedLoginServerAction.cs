namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The clear remembered login server action.
    /// </summary>
    internal class ClearRememberedLoginServerAction : ServerAction
    {
    }
}
