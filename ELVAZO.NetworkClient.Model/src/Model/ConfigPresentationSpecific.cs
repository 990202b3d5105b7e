namespace ELVAZO.NetworkClient.Model
{
	/// <summary>
	/// Represents the configuration for a specific client screen resolution
	/// </summary>
    public class ConfigPresentationSpecific : ConfigBase
    {
		private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The resolution of these configurations. Can be toolbarConfig or legacy
		/// </summary>
		public string ClientConfig { get; private set; }

		public ConfigPresentationSpecific(string clientConfig)
			: base()
		{
			this.ClientConfig = clientConfig;
		}

	}
}
