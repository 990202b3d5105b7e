namespace ELVAZO.NetworkClient.DUCPAdapter.ServerActions
{
    /// <summary>
    /// The xix requested action.
    /// </summary>
    internal class XIXRequestedAction : ServerAction
    {
    }
}
