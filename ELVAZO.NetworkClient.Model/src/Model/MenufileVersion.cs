/*
 * Holds a menu file version as a date plus a revision number, and orders versions by date first
 * and revision second.
 */
using System;
using System.Globalization;

namespace ELVAZO.NetworkClient.Model
{
	public struct MenufileVersion
	{
		public DateTime Datum { get; set; }
		public int Revision { get; set; }

		/// <summary>
		/// Expects eight digits in yyyyMMdd form, one separator character at index 8 that is
		/// skipped, and the revision from index 9 on. Null or strings of nine characters or fewer
		/// return the default version; a bad date or revision throws.
		/// </summary>
		public static MenufileVersion Parse(string str)
		{
			if (str != null && str.Length > 9)
			{
				return new MenufileVersion
				{
					Datum = DateTime.ParseExact(str.Substring(0, 8), "yyyyMMdd", DateTimeFormatInfo.InvariantInfo),
					Revision = Convert.ToInt32(str.Substring(9), NumberFormatInfo.InvariantInfo)
				};
			}

			return default(MenufileVersion);
		}

		/// <summary>
		/// Compares the date first, then the revision. For example, a later date wins even when its
		/// revision is lower.
		/// </summary>
		public static int Compare(MenufileVersion v1, MenufileVersion v2)
		{
			if (v1 > v2)
				return 1;
			if (v1 < v2)
				return -1;

			return 0;
		}

		public static bool operator >(MenufileVersion v1, MenufileVersion v2)
		{
			if (v1.Datum > v2.Datum || (v1.Datum == v2.Datum && v1.Revision > v2.Revision)) 
				return true;
			return false;
		}

		public static bool operator <(MenufileVersion v1, MenufileVersion v2)
		{
			if (v1.Datum < v2.Datum || (v1.Datum == v2.Datum && v1.Revision < v2.Revision))
				return true;
			return false;
		}

		public static bool operator ==(MenufileVersion v1, MenufileVersion v2)
		{
			if (v1.Datum == v2.Datum && v1.Revision == v2.Revision)
				return true;
			return false;
		}

		public static bool operator !=(MenufileVersion v1, MenufileVersion v2)
		{
			if (v1.Datum != v2.Datum || v1.Revision != v2.Revision)
				return true;
			return false;
		}

		/// <summary>
		/// Hashes the two fields that == compares, which keeps the hash consistent with Equals.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 13;
			hash = (hash * 7) + Datum.GetHashCode();
			hash = (hash * 7) + Revision.GetHashCode();
			return hash;
		}

		public override bool Equals(object obj)
		{
			if (obj is MenufileVersion)
				return this == ((MenufileVersion)obj);
			return false;
		}
	}
}
