/*
 * Holds Adressnummer, Password and IsDefault as plain properties with no logic.
 */
namespace ELVAZO.NetworkClient.Model
{
	public class ConfigOSP
	{
		public string Adressnummer {
			get;
			set;
		}

		public string Password {
			get;
			set;
		}

		public bool IsDefault {
			get;
			set;
		}
	}
}
