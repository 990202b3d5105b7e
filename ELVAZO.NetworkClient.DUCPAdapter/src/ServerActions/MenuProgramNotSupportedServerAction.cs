namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The menu program not supported server action.
    /// </summary>
    internal class MenuProgramNotSupportedServerAction : ServerAction
    {
    }
}
