using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Antwort auf eine Meldung (OK, YES, NO, CAN).
    /// </summary>
    public class MessageAction : ScreenAction
    {
        public MessageAnswer Answer { get; set; }
    }
}
