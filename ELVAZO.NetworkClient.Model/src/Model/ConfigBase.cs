using System;
using System.Collections.Generic;
using System.Linq;

namespace ELVAZO.NetworkClient.Model
{
	/// <summary>
	/// Represents a base config class with value-storages
	/// </summary>
	public abstract class ConfigBase
	{
		private Dictionary<String, String> values = new Dictionary<String, String>();
		private Dictionary<String, String> modified = new Dictionary<String, String>();

		/// <summary>
		/// Gets all or the modified value for a given key
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public string Get(string key)
		{
			if (modified.ContainsKey(key))
			{
				return modified[key];
			}
			else if (values.ContainsKey(key))
			{
				return values[key];
			}
			return null;
		}

		/// <summary>
		/// Sets a config key without flagging it as modified
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void SetValue(string key, string value)
		{
			#region Workaround to prevent NULL values

			if (value == null)
			{
				value = "";
			}

			#endregion

			if (values.ContainsKey(key))
			{
				values[key] = value;
			}
			else
			{
				values.Add(key, value);
			}
		}

		/// <summary>
		/// Sets a key as modified. This will move the key from values to modified, where it will be ignored when saving the configuration.
		/// If the modified value is equal to the original one it will be ignored and removed from the modified-map
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void SetModified(string key, string value)
		{
			#region Workaround to prevent NULL values

			if (value == null)
			{
				value = "";
			}

			#endregion

			if (!values.ContainsKey(key) || ((values.ContainsKey(key) && !value.Equals(values[key]))))
			{
				if (modified.ContainsKey(key))
				{
					modified[key] = value;
				}
				else
				{
					modified.Add(key, value);
				}
			}
			else
			{
				if (modified.ContainsKey(key))
					modified.Remove(key);
			}
		}

		/// <summary>
		/// Checks if there are any modified keys
		/// </summary>
		/// <returns></returns>
		public bool HasModified()
		{
			return modified.Count > 0;
		}

		/// <summary>
		/// Checks if the given key has been modified
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public bool HasModified(string key)
		{
			return modified.ContainsKey(key);
		}

		/// <summary>
		/// Returns a map of alle modified values, after that it copies the modified-values into the original values and clears the modified-map
		/// </summary>
		/// <returns></returns>
		public Dictionary<String, String> GetModifiedValuesAndReset()
		{
			Dictionary<String, String> modifiedValues = modified;
			modified = new Dictionary<string, string>();
			foreach (string key in modifiedValues.Keys)
			{
				if (values.ContainsKey(key))
				{
					values[key] = modifiedValues[key];
				}
				else
				{
					values.Add(key, modifiedValues[key]);
				}
			}

			return modifiedValues;
		}

		public void ResetModified(string key)
		{
			if (modified.ContainsKey(key))
			{
				modified.Remove(key);
			}
		}
	}

}
