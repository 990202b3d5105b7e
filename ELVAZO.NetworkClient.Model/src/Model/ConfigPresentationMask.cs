/*
 * Exposes the settings of one input mask as typed properties over the string key/value store
 * inherited from ConfigBaseSpecific, reading with Get and writing with SetModified. Most keys live
 * on this object itself, while window position, size and mode go to
 * CurrentScreenPresentationConfiguration and the last used file goes to
 * CurrentWorkstationPresentationConfiguration. Every getter treats a missing or empty value as its
 * default. A value that fails to parse is logged at debug level and also falls back to the
 * default, so a broken stored value never throws to the caller. Column settings are kept as
 * serialized XML, and the parsed array is cached after its first successful read or write.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Drawing;
using System.Globalization;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model
{
	/// <summary>
	/// Spezifische Konfiguration für ein Eingabemaske
	/// </summary>
	public class ConfigPresentationMask : ConfigBaseSpecific
	{
		/// <summary>
		/// Used only to record parse failures before a getter falls back to its default.
		/// </summary>
		private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		#region Query Settings

		public int NumberOfColumns { get; set; }
		public int NumberOfRows { get; set; }

		/// <summary>
		/// Negative row or column counts still count as valid here; only a zero in either one makes
		/// the config invalid.
		/// </summary>
		public bool HasValidConfig
		{
			get { return NumberOfColumns != 0 && NumberOfRows != 0; }
		}

		#endregion

		#region Pane-Configuration

		/// <summary>
		/// Cache for ColumnSettings. Once it is filled, the getter returns it without reading the
		/// stored string again.
		/// </summary>
		private ConfigColumn[] columnSettings = null;

		/// <summary>
		/// ContentWidth and ContentHeight are plain in-memory properties and are not written to the
		/// store.
		/// </summary>
		public int ContentWidth { get; set; }
		public int ContentHeight { get; set; }
		/// <summary>
		/// Returns -1 when the key is missing, empty or not an integer.
		/// </summary>
		public int ContainerSize
		{
			get
			{
				var val = Get("ContainerSize");
				if (!string.IsNullOrEmpty(val))
				{
					try { return Convert.ToInt32(val, CultureInfo.InvariantCulture); }
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "ContainerSize"); }
				}

				return -1;
			}
			set { SetModified("ContainerSize", value.ToString(CultureInfo.InvariantCulture)); }
		}

		/// <summary>
		/// Stored as comma-separated integers, so "3,1,2" gives [3,1,2]. A single bad entry, such
		/// as the empty one in "3,,2", makes the whole getter return an empty array.
		/// </summary>
		public int[] ColumnOrders
		{
			get
			{
				var val = Get("ColumnOrders");
				if (!string.IsNullOrEmpty(val))
				{
					try
					{
						var values = val.Split(new char[] { ',' }).ToList();
						return values.ConvertAll(x => Convert.ToInt32(x, NumberFormatInfo.InvariantInfo)).ToArray();
					}
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "ColumnOrders"); }
				}

				return new int[] { };
			}
			set { SetModified("ColumnOrders", string.Join(",", value)); }
		}
		/// <summary>
		/// Same format and fallback as ColumnOrders; the setter formats each number with the
		/// invariant culture.
		/// </summary>
		public int[] ColumnSizes
		{
			get
			{
				var val = Get("ColumnSizes");
				if (!string.IsNullOrEmpty(val))
				{
					try
					{
						var values = val.Split(new char[] { ',' }).ToList();
						return values.ConvertAll(x => Convert.ToInt32(x, NumberFormatInfo.InvariantInfo)).ToArray();
					}
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "ColumnSizes"); }
				}

				return new int[] { };
			}
			set { SetModified("ColumnSizes", string.Join(",", value.Select(f => f.ToString(NumberFormatInfo.InvariantInfo)))); }
		}

		/// <summary>
		/// Uses the invariant culture in both directions so that decimals use "." and cannot clash
		/// with the "," separator; "1.5,2" reads as [1.5, 2].
		/// </summary>
		public float[] ColumnSizesEH
		{
			get
			{
				var val = Get("ColumnSizesEH");
				if (!string.IsNullOrEmpty(val))
				{
					try
					{
						var values = val.Split(new char[] { ',' }).ToList();
						return values.ConvertAll(x => Convert.ToSingle(x, NumberFormatInfo.InvariantInfo)).ToArray();
					}
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "ColumnSizesEH"); }
				}

				return new float[] { };
			}
			set { SetModified("ColumnSizesEH", string.Join(",", value.Select(f => f.ToString(NumberFormatInfo.InvariantInfo)))); }
		}

		public ConfigColumn[] ColumnSettings
		{
			get
			{
				// Stays empty unless the cache is set or deserialization succeeds.
				var ret = new ConfigColumn[] { };
				if (this.columnSettings != null)
					ret = this.columnSettings;
				else
				{
					// A null stored value makes the StringReader constructor throw, and an empty
					// one fails XML parsing; both are caught. Because the cache is then left
					// unset, the next call tries again.
					try
					{
						XmlSerializer columnSerializer = new XmlSerializer(typeof(ConfigColumn[]));
						using (TextReader reader = new StringReader(Get("ColumnSettings")))
						{
							ret = columnSerializer.Deserialize(reader) as ConfigColumn[];
							this.columnSettings = ret;
						}
					}
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "ColumnSettings"); }
				}

				return ret;
			}
			set
			{
				// Serialize to XML as string without indention
				var settings = new XmlWriterSettings();
				// Leaves out the XML declaration so that the stored string starts directly with
				// the root element.
				settings.OmitXmlDeclaration = true;
				settings.Indent = false;
				using (MemoryStream stream = new MemoryStream())
				using (XmlWriter writer = XmlWriter.Create(stream, settings))
				using (StreamReader streamReader = new StreamReader(stream))
				{
					XmlSerializer columnSerializer = new XmlSerializer(typeof(ConfigColumn[]));
					XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
					// Mapping the empty prefix to the empty namespace keeps the xsi/xsd namespace
					// declarations out of the output.
					ns.Add("", "");
					columnSerializer.Serialize(writer, value, ns);
					// Rewinds the stream so the reader reads the serialized text from its first
					// byte.
					stream.Position = 0;

					SetModified("ColumnSettings", streamReader.ReadToEnd());

					// Updates the cache with the same array, so the getter does not need to parse
					// the text it just stored.
					this.columnSettings = value;
					writer.Close();
				}
			}
		}

		/// <summary>
		/// The setter writes "True" or "False". The getter accepts these without regard to case;
		/// any other text yields false.
		/// </summary>
		public bool ExpandRecords
		{
			get
			{
				var val = Get("ExpandRecords");
				if (!string.IsNullOrEmpty(val))
				{
					try { return Convert.ToBoolean(val, CultureInfo.InvariantCulture); }
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "ExpandRecords"); }
				}

				return false;
			}
			set { SetModified("ExpandRecords", value.ToString()); }
		}

		/// <summary>
		/// Defaults to 0 when the value is missing or invalid.
		/// </summary>
		public int RefreshTimer
		{
			get
			{
				var val = Get("RefreshTimer");
				if (!string.IsNullOrEmpty(val))
				{
					try { return Convert.ToInt32(val, CultureInfo.InvariantCulture); }
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "RefreshTimer"); }
				}

				return 0;
			}
			set { SetModified("RefreshTimer", value.ToString(CultureInfo.InvariantCulture)); }
		}

		#region Pane-Window Positions
		/// <summary>
		/// Stored per screen as "x,y". If the value has fewer than two numbers, the index throws,
		/// the error is caught, and the point is (0,0); extra numbers are ignored.
		/// </summary>
		public Point WindowPosition
		{
			get
			{
				var val = CurrentScreenPresentationConfiguration.Get("WindowPosition");
				if (!string.IsNullOrEmpty(val))
				{
					try
					{
						var values = val.Split(new char[] { ',' }).ToList();
						var pos = values.ConvertAll(x => Convert.ToInt32(x, NumberFormatInfo.InvariantInfo)).ToArray();
						return new Point(pos[0], pos[1]);
					}
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "WindowPosition"); }
				}
				
				return new Point();
			}
			set { CurrentScreenPresentationConfiguration.SetModified("WindowPosition", value.X.ToString(CultureInfo.InvariantCulture) + "," + value.Y.ToString(CultureInfo.InvariantCulture)); }
		}

		/// <summary>
		/// Stored per screen as "width,height", with the same fallback to an empty size as
		/// WindowPosition.
		/// </summary>
		public Size WindowSize
		{
			get
			{
				var val = CurrentScreenPresentationConfiguration.Get("WindowSize");
				if (!string.IsNullOrEmpty(val))
				{
					try
					{
						var values = val.Split(new char[] { ',' }).ToList();
						var size = values.ConvertAll(x => Convert.ToInt32(x, NumberFormatInfo.InvariantInfo)).ToArray();
						return new Size(size[0], size[1]);
					}
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "WindowSize"); }
				}

				return new Size();
			}
			set { CurrentScreenPresentationConfiguration.SetModified("WindowSize", value.Width.ToString(CultureInfo.InvariantCulture) + "," + value.Height.ToString(CultureInfo.InvariantCulture)); }
		}

		/// <summary>
		/// Stored per screen; defaults to 0.
		/// </summary>
		public int Fenstermodus
		{
			get
			{
				var val = CurrentScreenPresentationConfiguration.Get("Fenstermodus");
				if (!string.IsNullOrEmpty(val))
				{
					try { return Convert.ToInt32(val, NumberFormatInfo.InvariantInfo); }
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "Fenstermodus"); }
				}

				return 0;
			}
			set { CurrentScreenPresentationConfiguration.SetModified("Fenstermodus", value.ToString(CultureInfo.InvariantCulture)); }
		}

		/// <summary>
		/// Stored per workstation, not per mask. Null is normalised to "".
		/// </summary>
		public string LastUsedFileMakerFile
		{
			get
			{
				var val = CurrentWorkstationPresentationConfiguration.Get("LastUsedFileMakerFile");
				if (!string.IsNullOrEmpty(val))
					return val;
				else
					return "";
			}
			set { CurrentWorkstationPresentationConfiguration.SetModified("LastUsedFileMakerFile", value); }
		}
		#endregion

		#region Window Menu Settings

		public bool AutoHide
		{
			get
			{
				var val = Get("AutoHide");
				if (!string.IsNullOrEmpty(val))
				{
					try { return Convert.ToBoolean(val, CultureInfo.InvariantCulture); }
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "AutoHide"); }
				}

				return false;
			}
			set { SetModified("AutoHide", value.ToString()); }
		}

		/// <summary>
		/// Stored as an Int16 number. Any number that parses is cast, even one with no matching
		/// enum member, while an overflow or bad text falls back to Normal.
		/// </summary>
		public MenuDisplayMode DisplayMode
		{
			get
			{
				var val = Get("DisplayMode");
				if (!string.IsNullOrEmpty(val))
				{
					try { return (MenuDisplayMode)Convert.ToInt16(val, CultureInfo.InvariantCulture); }
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "DisplayMode"); }
				}

				return MenuDisplayMode.Normal;
			}
			set { SetModified("DisplayMode", ((Int16)value).ToString(CultureInfo.InvariantCulture)); }
		}

		public bool OpenGroups
		{
			get
			{
				var val = Get("OpenGroups");
				if (!string.IsNullOrEmpty(val))
				{
					try { return Convert.ToBoolean(val, CultureInfo.InvariantCulture); }
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "OpenGroups"); }
				}

				return false;
			}
			set { SetModified("OpenGroups", value.ToString()); }
		}

		public bool MinimizeToSystray
		{
			get
			{
				var val = Get("MinimizeToSystray");
				if (!string.IsNullOrEmpty(val))
				{
					try { return Convert.ToBoolean(val, CultureInfo.InvariantCulture); }
					catch (Exception e) { logger.DebugFormatException(e, "Invalid format stored for {0}, using default value", "MinimizeToSystray"); }
				}

				return false;
			}
			set { SetModified("MinimizeToSystray", value.ToString()); }
		}

		#endregion

		/// <summary>
		/// The per-field key is composed as key + "_" + field.Name; key "Width" and field "F1" give
		/// "Width_F1". GetField composes it the same way, so the two calls match.
		/// </summary>
		public void SetFieldModified(ScreenField field, string key, string value)
		{
			SetModified(key + "_" + field.Name, value);
		}

		public string GetField(ScreenField field, string key)
		{
			return Get(key + "_" + field.Name);
		}
		#endregion
	}
}
