using System;

namespace ELVAZO.NetworkClient.Model
{
	/// <summary>
	/// Represents a changed width of a column in a desktop list
	/// </summary>
    [Serializable]
	public class ConfigColumn
	{
		public int Index { get; set; }

		public string Name { get; set; }

		public float Width { get; set; }
	}
}
