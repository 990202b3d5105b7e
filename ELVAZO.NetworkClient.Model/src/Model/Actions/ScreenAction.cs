namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Vom Benutzer in der View ausgelöste Aktion, die der Adapter an den Server meldet.
    /// </summary>
    public abstract class ScreenAction
    {
    }
}
