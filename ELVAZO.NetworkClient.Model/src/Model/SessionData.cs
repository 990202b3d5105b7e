#region Using Directives

using System;
using System.Collections.Generic;

using ELVAZO.NetworkClient.Model.Enums;

#endregion

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// The SessionData class.
    /// </summary>
    [Serializable]
    public class SessionData
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets ConfigClient.
        /// </summary>
        public ConfigClient ConfigClient { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether LoginFirstSignon.
        /// </summary>
        public bool LoginFirstSignon { get; set; }

        /// <summary>
        /// Gets or sets LoginConfig.
        /// </summary>
        public string LoginConfig { get; set; }

        /// <summary>
        /// Gets or sets LoginUserId.
        /// </summary>
        public string LoginUserId { get; set; }

        /// <summary>
        /// Gets or sets LoginPassword.
        /// </summary>
        public string LoginPassword { get; set; }

        /// <summary>
        /// Gets or sets LoginProgram.
        /// </summary>
        public string LoginProgram { get; set; }

        /// <summary>
        /// Gets or sets LoginFkt.
        /// </summary>
        public string LoginFkt { get; set; }

        /// <summary>
        /// Gets or sets LoginLsf.
        /// </summary>
        public string LoginLsf { get; set; }

        /// <summary>
        /// Gets or sets LoginRes.
        /// </summary>
        public string LoginRes { get; set; }

        /// <summary>
        /// Gets or sets LoginIdx.
        /// </summary>
        public string LoginIdx { get; set; }

        /// <summary>
        /// Gets or sets LoginLicenseKey.
        /// </summary>
        public string LoginLicenseKey { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether LoginSingleSignOn.
        /// </summary>
        public bool LoginSingleSignOn { get; set; }

        /// <summary>
        /// Gets or sets LoginNCM.
        /// </summary>
        public MaskFile LoginNcm { get; set; }

        /// <summary>
        /// Gets or sets ExtendedIndex.
        /// </summary>
        public string ExtendedIndex { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether LoginAlwaysPrompt.
        /// </summary>
        public bool LoginAlwaysPrompt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether LoginManual.
        /// </summary>
        public bool LoginManual { get; set; }

        /// <summary>
        /// Gets or sets the ServerFeatures.
        /// </summary>
        public ServerFeature ServerFeatures { get; set; }

        /// <summary>
        /// Gets or sets SessionToken.
        /// </summary>
        public string SessionToken { get; set; }

        /// <summary>
        /// Gets or sets SessionRequiredVersionClient.
        /// </summary>
        public Version SessionRequiredVersionClient { get; set; }

        /// <summary>
        /// Gets or sets SessionVersionDatabase.
        /// </summary>
        public string SessionVersionDatabase { get; set; }

        /// <summary>
        /// Gets or sets SessionVersionElvazo.
        /// </summary>
        public decimal SessionVersionElvazo { get; set; }

        /// <summary>
        /// Gets or sets SessionVersionMenu.
        /// </summary>
        public MenufileVersion SessionVersionMenu { get; set; }

        /// <summary>
        /// Gets or sets SessionLibrary.
        /// </summary>
        public string SessionLibrary { get; set; }

        /// <summary>
        /// Gets or sets SessionBuchhaltung.
        /// </summary>
        public string SessionBuchhaltung { get; set; }

        /// <summary>
        /// Gets or sets SessionDescription.
        /// </summary>
        public string SessionDescription { get; set; }

        /// <summary>
        /// Gets or sets SessionProjekt.
        /// </summary>
        public string SessionProjekt { get; set; }

        /// <summary>
        /// Gets or sets SessionServerTime.
        /// </summary>
        public DateTime SessionServerTime { get; set; }

        /// <summary>
        /// Gets or sets SessionJobNumber.
        /// </summary>
        public string SessionJobNumber { get; set; }

        /// <summary>
        /// Gets or sets Screens.
        /// </summary>
        public List<ScreenStructure> Screens { get; set; }

        /// <summary>
        /// Gets or sets Message.
        /// </summary>
        public ScreenMessage Message { get; set; }

        /// <summary>
        /// Gets or sets Status.
        /// </summary>
        public ScreenStatus Status { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Terminating.
        /// </summary>
        public bool Terminating { get; set; }

        /// <summary>
        /// Gets or sets TerminatingUBIDX.
        /// </summary>
        public string TerminatingUBIDX { get; set; }

        /// <summary>
        /// Gets or sets Command.
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// Gets or sets the DelayedDownload.
        /// </summary>
        public string DelayedDownload { get; set; }

        /// <summary>
        /// Gets or sets the DelayedDownloadAction.
        /// </summary>
        public DelayedDownloadAction DelayedDownloadAction { get; set; }

        /// <summary>
        /// Gets or sets the FileDownloadData.
        /// </summary>
        public string FileDownloadData { get; set; }

        /// <summary>
        /// Gets or sets the Policy.
        /// </summary>
        public List<string> Policy { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsMultimediaFolderCleared.
        /// </summary>
        public bool IsMultimediaFolderCleared { get; set; }

        /// <summary>
        /// Gets or sets ExternalServerApplicationReturnValue.
        /// </summary>
        public string ExternalServerApplicationReturnValue { get; set; }
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionData"/> class.
        /// </summary>
        public SessionData()
        {
            this.Screens = new List<ScreenStructure>();
            this.LoginFirstSignon = true;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The is feature supported.
        /// </summary>
        /// <param name="serverFeature">
        /// The server feature.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool IsFeatureSupported(ServerFeature serverFeature)
        {
            return this.ServerFeatures.HasFlag(serverFeature);
        }

        #endregion

        public SessionInfo GenerateSessionInfo()
        {
            var sessionInfo = new SessionInfo();
            sessionInfo.ConfigClient = this.ConfigClient;
            sessionInfo.LoginUserId = this.LoginUserId;
            sessionInfo.LoginPassword = this.LoginPassword;
            sessionInfo.LoginSingleSignOn = this.LoginSingleSignOn;

            if (!this.LoginSingleSignOn)
            {
                sessionInfo.SessionToken = this.SessionToken;
            }

            sessionInfo.ServerFeatures = this.ServerFeatures;

            return sessionInfo;
        }
    }
}
