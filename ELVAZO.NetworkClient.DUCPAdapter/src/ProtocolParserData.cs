namespace ELVAZO.NetworkClient.DUCPAdapter
{
    using System.Collections.Generic;

    using ELVAZO.NetworkClient.Model;

    /// <summary>
    /// The protocol parser data.
    /// </summary>
    internal class ProtocolParserData
    {
        /// <summary>
        /// Gets or sets the current screen.
        /// </summary>
        public ScreenStructure CurrentScreen { get; set; }

        /// <summary>
        /// Gets or sets the current container.
        /// </summary>
        public ScreenContainer CurrentContainer { get; set; }

        /// <summary>
        /// Gets or sets the current record.
        /// </summary>
        public ScreenRecord CurrentRecord { get; set; }

        /// <summary>
        /// Gets or sets the current matrix.
        /// </summary>
        public ScreenMatrix CurrentMatrix { get; set; }

        /// <summary>
        /// Gets or sets the current canvas.
        /// </summary>
        public ScreenCanvas CurrentCanvas { get; set; }

        /// <summary>
        /// Gets or sets the element stack.
        /// </summary>
        public Stack<ScreenElement> ElementStack { get; set; }

        /// <summary>
        /// Gets or sets the position delta.
        /// </summary>
        public int PositionDelta { get; set; }
    }
}
