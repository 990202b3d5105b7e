using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model.Actions
{
    /// <summary>
    /// Im Container blättern (FKT NEXT/PREV).
    /// </summary>
    public class ContainerAction : ScreenAction
    {
        public ContainerActionType ActionType { get; set; }
    }
}
