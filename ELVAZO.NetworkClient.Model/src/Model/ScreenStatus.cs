namespace ELVAZO.NetworkClient.Model
{
    using System;

    /// <summary>
    /// The screen status.
    /// </summary>
    [Serializable]
    public class ScreenStatus
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets Text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets CurrentStep.
        /// </summary>
        public int CurrentStep { get; set; }

        /// <summary>
        /// Gets or sets MaxSteps.
        /// </summary>
        public int MaxSteps { get; set; }
        #endregion
    }
}
