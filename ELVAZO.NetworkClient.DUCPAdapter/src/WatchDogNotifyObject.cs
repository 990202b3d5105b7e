namespace ELVAZO.NetworkClient.DUCPAdapter
{
    using System;

    /// <summary>
    /// The watch dog notify object.
    /// </summary>
    public class WatchDogNotifyObject : Exception
    {
    }
}
