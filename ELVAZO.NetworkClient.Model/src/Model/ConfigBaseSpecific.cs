/*
 * Keeps a list of ConfigPresentationSpecific entries keyed by their ClientConfig string. An entry
 * is created and registered the first time it is looked up. Two "current" slots point at entries
 * chosen by callers. The legacy entry is reached through the same lookup.
 */
using System.Collections.Generic;
using System.Linq;

namespace ELVAZO.NetworkClient.Model
{
	/// <summary>
	/// Represents a config class with device specific configurations (screen resolutions)
	/// </summary>
	public abstract class ConfigBaseSpecific : ConfigBase
	{

		List<ConfigPresentationSpecific> workstationPresentationConfigurations = new List<ConfigPresentationSpecific>();
		public ConfigPresentationSpecific[] WorkstationPresentationConfigurations {
			get {
				// Returns a snapshot array, so changing the array does not change the stored list.
				return workstationPresentationConfigurations.ToArray();
			}
		}
		/// <summary>
		/// Get a specific config for a given resolution
		/// </summary>
		/// <param name="clientConfig"></param>
		/// <returns></returns>
		public ConfigPresentationSpecific GetOrCreateWorkstationConfig(string clientConfig)
		{
			// Linear search for the first match. This method adds an entry only when none is
			// found, so it never creates duplicate keys.
			ConfigPresentationSpecific wConfig = (from c in workstationPresentationConfigurations where c.ClientConfig == clientConfig select c).FirstOrDefault();
			if (wConfig == null)
			{
				wConfig = new ConfigPresentationSpecific(clientConfig);
				workstationPresentationConfigurations.Add(wConfig);
			}

			return wConfig;
		}

		/// <summary>
		/// This class never sets it; it stays null until a caller assigns an entry.
		/// </summary>
		ConfigPresentationSpecific currentWorkstationPresentationConfiguration = null;
		/// <summary>
		/// Gets the current resolution-specific configuration
		/// </summary>
		public ConfigPresentationSpecific CurrentWorkstationPresentationConfiguration {
			get { return currentWorkstationPresentationConfiguration; }
			set { currentWorkstationPresentationConfiguration = value; }
		}

		/// <summary>
		/// Null until a caller assigns it; nothing here links it to the workstation slot.
		/// </summary>
		ConfigPresentationSpecific currentScreenPresentationConfiguration = null;
		public ConfigPresentationSpecific CurrentScreenPresentationConfiguration {
			get { return currentScreenPresentationConfiguration; }
			set { currentScreenPresentationConfiguration = value; }
		}

		public ConfigPresentationSpecific LegacyPresentationConfiguration {
			get {
				// The first read creates and registers the "legacy" entry; later reads return that
				// same instance.
				return GetOrCreateWorkstationConfig("legacy");
			}
		}

	}

}
