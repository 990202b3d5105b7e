using System;

namespace ELVAZO.NetworkClient.Model
{
	public class AuthenticationClaims
	{
		/// <summary>
		/// The ELVAZO username
		/// </summary>
		public string UserName { get; set; }
		/// <summary>
		/// The name of the ELVAZO Configuration
		/// </summary>
		public string ConfigurationName { get; set; }
		/// <summary>
		/// Address of the MobileServer
		/// </summary>
		public string ServerAddress { get; set; }
		/// <summary>
		/// Name of the ELVAZO library
		/// </summary>
		public string Library { get; set; }
		/// <summary>
		/// Port of the MobileServer
		/// </summary>
		public int Port { get; set; }
		/// <summary>
		/// Should the ELVAZO data be sent encrypted?
		/// </summary>
		public bool UseSsl { get; set; }
		/// <summary>
		/// Flag if a Single-Sign-On should be used
		/// </summary>
		public bool SingleSignOn { get; set; }

		/// <summary>
		/// Version of the TelnoNo application 
		/// </summary>
		public string ClientVersion { get; set; }
		/// <summary>
		/// Name of the client computer
		/// </summary>
		public string Workstation { get; set; }

		/// <summary>
		/// Operating System of the client computer
		/// </summary>
		public string OperatingSystem { get; set; }
		/// <summary>
		/// Name of the current executable the user is using (DEVICE, ADMIN, etc)
		/// </summary>
		public string LoginProgram { get; set; }
		/// <summary>
		/// Licensekey which is used for login
		/// </summary>
		public string LoginLicenseKey { get; set; }

		public override string ToString()
		{
			return String.Format(System.Globalization.CultureInfo.InvariantCulture, "Server: {0}, Library: {1}, SingleSignOn: {2}, ClientVersion: {3}, Workstation: {4}, OperatingSystem: {5}, LoginProgram: {6}", ServerAddress, Library, SingleSignOn, ClientVersion, Workstation, OperatingSystem, LoginProgram);
		}
	}
}
