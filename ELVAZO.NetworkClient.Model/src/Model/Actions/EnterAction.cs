namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Eingabetaste (FKT 0000).
    /// </summary>
    public class EnterAction : ScreenAction
    {
    }
}
