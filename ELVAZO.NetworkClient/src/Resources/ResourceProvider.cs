namespace ELVAZO.NetworkClient.Resources
{
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.ServiceModel;
    using ELVAZO.NetworkClient.Model;

    /// <summary>
    /// Stellt den Sessionmanager (/manager) bereit und verbindet die Sitzungen mit ihm.
    /// </summary>
    public static class ResourceProvider
    {
        private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Adresse des Sessionmanagers (WCF, nur auf diesem Rechner)
        /// </summary>
        public static string ManagerAddress = "net.tcp://127.0.0.1:8739/ELVAZO/Manager";

        private static ServiceHost managerHost;
        private static SessionInfo registeredSession;

        /// <summary>
        /// Startet den Sessionmanager
        /// </summary>
        public static void SetupManager()
        {
            managerHost = new ServiceHost(new Manager());
            managerHost.AddServiceEndpoint(typeof(IManager), new NetTcpBinding(), ManagerAddress);
            managerHost.Open();
            logger.ClientFormat("Der Sessionmanager ist unter {0} erreichbar.", ManagerAddress);
        }

        public static void DestroyManager()
        {
            managerHost?.Close();
            managerHost = null;
        }

        /// <summary>
        /// Verbindet die Sitzung mit dem laufenden Sessionmanager (Bildkonverter, aktive Sitzungen für die Anmeldung); ohne Manager bleibt alles wie es ist
        /// </summary>
        public static void ConnectManager(LoginInformation loginInformation)
        {
            try
            {
                var manager = new ChannelFactory<IManager>(new NetTcpBinding(), ManagerAddress).CreateChannel();
                loginInformation.ActiveSessions.AddRange(manager.GetAllInstances());
                ResourceMultiSizeImage.Converter = manager;
            }
            catch (Exception e)
            {
                logger.DebugFormat("Kein Sessionmanager erreichbar: {0}", e.Message);
            }
        }

        /// <summary>
        /// Meldet die angemeldete Sitzung beim Sessionmanager an
        /// </summary>
        public static void RegisterSession(SessionData sessionData)
        {
            try
            {
                var sessionInfo = sessionData.GenerateSessionInfo();
                sessionInfo.ProcessId = Process.GetCurrentProcess().Id;
                if (ResourceMultiSizeImage.Converter != null && ResourceMultiSizeImage.Converter.RegisterInstance(sessionInfo))
                {
                    registeredSession = sessionInfo;
                }
            }
            catch (Exception e)
            {
                logger.DebugFormat("Die Sitzung konnte nicht beim Sessionmanager angemeldet werden: {0}", e.Message);
            }
        }

        /// <summary>
        /// Meldet die Sitzung am Ende beim Sessionmanager ab
        /// </summary>
        public static void RemoveSession()
        {
            try
            {
                if (registeredSession != null)
                {
                    ResourceMultiSizeImage.Converter.RemoveInstance(registeredSession);
                }
            }
            catch (Exception e)
            {
                logger.DebugFormat("Die Sitzung konnte nicht beim Sessionmanager abgemeldet werden: {0}", e.Message);
            }

            registeredSession = null;
        }
    }
}
