/*
 * Models a menu file: Menufile is the top-level group, carrying a version and a default
 * description, and MenufileItem is a leaf whose equality depends only on Program, ProgramMode and
 * Ubidx.
 */
using System;

namespace ELVAZO.NetworkClient.Model
{
	public class Menufile : MenufileGroup
	{
		public MenufileVersion Version { get; set; }

		public Menufile()
		{
			Beschreibung = "ELVAZO";
		}
	}

	#region Menufileitems (Leaf)
	[Serializable]
	public class MenufileItem : MenufileEntry
	{
		public string Program { get; set; }
		public string ProgramMode { get; set; }
		public string Ubidx { get; set; }

		public override bool Equals(object obj) 
		{
			var item = obj as MenufileItem;
			if (item != null &&
				item.Program == this.Program &&
				item.ProgramMode == this.ProgramMode &&
				item.Ubidx == this.Ubidx)
				return true;
			return false;
		}

		public override int GetHashCode()
		{
			// Builds the hash from the same three fields that Equals compares, so equal items
			// always produce equal hashes.
			return (Program + "\t" + ProgramMode + "\t" + Ubidx).GetHashCode();
		}
	}
	#endregion
}
