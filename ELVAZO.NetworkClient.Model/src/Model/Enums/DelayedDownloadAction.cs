namespace ELVAZO.NetworkClient.Model.Enums
{
    /// <summary>
    /// Was nach einem verzögerten Download geschieht (CMD DOWNLOAD, DOWNLOADPROMPT, DOWNLOADPRINT).
    /// </summary>
    public enum DelayedDownloadAction
    {
        None = 0,
        Prompt,
        Print
    }
}
