namespace ELVAZO.NetworkClient.DUCPAdapter
{
    /// <summary>
    /// The answer mode.
    /// </summary>
    internal enum AnswerMode
    {
        /// <summary>
        /// The screen answer.
        /// </summary>
        ScreenAnswer,

        /// <summary>
        /// The simple line.
        /// </summary>
        SimpleLine,

        /// <summary>
        /// The binary.
        /// </summary>
        Binary
    }
}
