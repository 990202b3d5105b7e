/*
 * Holds the screen field this help action refers to, null until set.
 */
namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Feldhilfe (HLP).
    /// </summary>
    public class FieldHelpAction : ScreenAction
    {
        public ScreenField ScreenField { get; set; }
    }
}
