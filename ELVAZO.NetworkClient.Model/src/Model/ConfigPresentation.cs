/*
 * Presents presentation settings as typed properties over string key/value configuration. Each
 * stored property reads a raw string from this object's own Get, from
 * CurrentScreenPresentationConfiguration or from CurrentWorkstationPresentationConfiguration. It
 * parses that string and falls back to a fixed default when the value is empty or cannot be
 * parsed, logging the failure at debug level. Setters format the value back to a string and pass
 * it to the matching SetModified. Font sizes are derived from the system message box font, and the
 * recognition images and menu arrays are built on first use and cached in private fields until
 * their setters replace them, while a set of layout metrics lives only in memory.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Xml.Serialization;
using ELVAZO.NetworkClient.Model.Enums;

namespace ELVAZO.NetworkClient.Model {
	public class ConfigPresentation : ConfigBaseSpecific {
		/// <summary>
		/// Shared by all instances and used for debug messages about stored values that cannot be
		/// parsed or are not supported.
		/// </summary>
		private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// These three static values are read from the current system fonts on every access and are
		/// never stored.
		/// </summary>
		public static float FontSizeDefault { get { return SystemFonts.MessageBoxFont.Size; } }

		public static float FontSizeMenu { get { return SystemFonts.MenuFont.Size; } }

		public static string FontMenu { get { return SystemFonts.MenuFont.Name; } }

		/// <summary>
		/// Offset added to FontSizeDefault to give FontSizeSmall. It is kept in the screen
		/// presentation configuration and parsed and formatted with the current culture; an empty
		/// or unparsable value gives 0.
		/// </summary>
		public float FontSizeDelta {
			get {
				var raw=CurrentScreenPresentationConfiguration.Get("FontSizeDelta");
				if (!String.IsNullOrEmpty(raw)) try { return Convert.ToSingle(raw); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "FontSizeDelta"); }
				return 0;
			}
			set { CurrentScreenPresentationConfiguration.SetModified("FontSizeDelta", value.ToString()); }
		}

		/// <summary>
		/// With a 9-point message box font and a delta of -1, Small is 8, Normal is 9.5 and Big is
		/// 13.
		/// </summary>
		public float FontSizeSmall { get { return FontSizeDefault+FontSizeDelta; } }

		public float FontSizeNormal { get { return FontSizeSmall+1.5f; } }

		public float FontSizeBig { get { return FontSizeSmall+5f; } }

		/// <summary>
		/// Falls back to the system message box font name when nothing is stored, whereas FontFixed
		/// falls back to a fixed monospace font name.
		/// </summary>
		public string FontNormal {
			get {
				var raw=CurrentScreenPresentationConfiguration.Get("FontNormal");
				if (!String.IsNullOrEmpty(raw)) return raw;
				return SystemFonts.MessageBoxFont.Name;
			}
			set { CurrentScreenPresentationConfiguration.SetModified("FontNormal", value); }
		}

		public string FontFixed {
			get {
				var raw=CurrentScreenPresentationConfiguration.Get("FontFixed");
				if (!String.IsNullOrEmpty(raw)) return raw;
				return "Lucida Console";
			}
			set { CurrentScreenPresentationConfiguration.SetModified("FontFixed", value); }
		}

		/// <summary>
		/// The layout metrics from here on are plain in-memory fields. No configuration store reads
		/// or writes them, and they stay at zero or null unless assigned, apart from the ones the
		/// constructor sets.
		/// </summary>
		private float _fontCharWidthSmall;
		public float FontCharWidthSmall { get { return _fontCharWidthSmall; } set { _fontCharWidthSmall=value; } }

		private bool _useUniformSizes;
		public bool UseUniformSizes { get { return _useUniformSizes; } set { _useUniformSizes=value; } }

		private bool _useColumnSettings;
		public bool UseColumnSettings { get { return _useColumnSettings; } set { _useColumnSettings=value; } }

		private int _cellSizeWidth;
		public int CellSizeWidth { get { return _cellSizeWidth; } set { _cellSizeWidth=value; } }

		private int _cellSizeHeight;
		public int CellSizeHeight { get { return _cellSizeHeight; } set { _cellSizeHeight=value; } }

		private int _cellBorderX;
		public int CellBorderX { get { return _cellBorderX; } set { _cellBorderX=value; } }

		private int _cellBorderY;
		public int CellBorderY { get { return _cellBorderY; } set { _cellBorderY=value; } }

		private int _titleFieldSpace;
		public int TitleFieldSpace { get { return _titleFieldSpace; } set { _titleFieldSpace=value; } }

		private int _fieldBorderBottom;
		public int FieldBorderBottom { get { return _fieldBorderBottom; } set { _fieldBorderBottom=value; } }

		private int _fieldContentHeight;
		public int FieldContentHeight { get { return _fieldContentHeight; } set { _fieldContentHeight=value; } }

		private int _gridSpace;
		public int GridSpace { get { return _gridSpace; } set { _gridSpace=value; } }

		private int _titleMaxLength;
		public int TitleMaxLength { get { return _titleMaxLength; } set { _titleMaxLength=value; } }

		private Color _colorFieldError;
		public Color ColorFieldError { get { return _colorFieldError; } set { _colorFieldError=value; } }

		private bool[] _invalidCharMask;
		public bool[] InvalidCharMask { get { return _invalidCharMask; } set { _invalidCharMask=value; } }

		/// <summary>
		/// Sets defaults only for the in-memory fields, because the getters of the stored
		/// properties supply their own defaults.
		/// </summary>
		public ConfigPresentation() {
			ColorFieldError=Color.FromArgb(255, 128, 128);
			UseUniformSizes=true;
			UseColumnSettings=true;
		}

		/// <summary>
		/// Kept per screen presentation configuration in invariant culture; the value is 32 when
		/// unset or unparsable.
		/// </summary>
		public int SlidebarIconSize {
			get {
				var raw=CurrentScreenPresentationConfiguration.Get("SlidebarIconSize");
				if (!String.IsNullOrEmpty(raw)) try { return Convert.ToInt32(raw, CultureInfo.InvariantCulture); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "SlidebarIconSize"); }
				return 32;
			}
			set { CurrentScreenPresentationConfiguration.SetModified("SlidebarIconSize", value.ToString(CultureInfo.InvariantCulture)); }
		}

		/// <summary>
		/// Read from this object's own store; an unset value comes back as an empty string, not
		/// null.
		/// </summary>
		public string RecognitionText {
			get {
				var raw=Get("RecognitionText");
				if (!String.IsNullOrEmpty(raw)) return raw;
				return "";
			}
			set { SetModified("RecognitionText", value); }
		}

		/// <summary>
		/// Stored as the ARGB integer in invariant culture and null when unset, empty or
		/// unparsable. The getter parses the string again on every access.
		/// </summary>
		public Color? RecognitionColor {
			get {
				var raw=Get("RecognitionColor");
				if (!String.IsNullOrEmpty(raw)) try { return Color.FromArgb(Convert.ToInt32(raw, CultureInfo.InvariantCulture)); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "RecognitionColor"); }
				return null;
			}
			set {
				// Clearing the color writes an empty string, which the getter reads back as null.
				if (value.HasValue) {
					SetModified("RecognitionColor", value.Value.ToArgb().ToString(CultureInfo.InvariantCulture));
				} else {
					SetModified("RecognitionColor", "");
				}
				// Drops both cached images so that the next RecognitionBitmap or
				// RecognitionIconTaskbar access redraws them in the new color.
				recognitionIcon=null;
				recognitionBitmap=null;
			}
		}

		/// <summary>
		/// Caches for the two recognition images; they stay null while no RecognitionColor is set
		/// and are rebuilt only after the RecognitionColor setter clears them.
		/// </summary>
		private Icon recognitionIcon=null;

		private Bitmap recognitionBitmap=null;

		public Bitmap RecognitionBitmap {
			// Callers must hold full trust under code access security before this getter runs, and
			// the icon getter below demands the same.
			[PermissionSet(SecurityAction.Demand, Name="FullTrust")]
			get {
				// Built once per color as a 16x16 bitmap filled entirely with the color, then
				// reused until RecognitionColor is set again.
				if (recognitionBitmap==null&&RecognitionColor.HasValue) {
					recognitionBitmap=new Bitmap(16, 16);
					using (var grc=Graphics.FromImage(recognitionBitmap)) {
						grc.Clear(RecognitionColor.Value);
					}
				}
				return recognitionBitmap;
			}
		}

		public Icon RecognitionIconTaskbar {
			[PermissionSet(SecurityAction.Demand, Name="FullTrust")]
			get {
				// Paints a 10x10 square at offset 6,6, which reaches the lower-right edges of the
				// 16x16 bitmap and leaves the rest unpainted, then makes an icon from the bitmap's
				// HICON.
				if (recognitionIcon==null&&RecognitionColor.HasValue) {
					using (var bmp=new Bitmap(16, 16)) {
						using (var grc=Graphics.FromImage(bmp))
						using (var brush=new SolidBrush(RecognitionColor.Value)) {
							grc.FillRectangle(brush, new Rectangle(6, 6, 10, 10));
						}
						recognitionIcon=Icon.FromHandle(bmp.GetHicon());
					}
				}
				return recognitionIcon;
			}
		}

		/// <summary>
		/// Read from this object's own store; the value is 2 when unset or unparsable.
		/// </summary>
		public int ContainerPadding {
			get {
				var raw=Get("ContainerPadding");
				if (!String.IsNullOrEmpty(raw)) try { return Convert.ToInt32(raw, CultureInfo.InvariantCulture); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "ContainerPadding"); }
				return 2;
			}
			set {
				SetModified("ContainerPadding", value.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// False when unset or unparsable; parsing accepts the True/False text that the setter
		/// writes.
		/// </summary>
		public bool ContainerAlternatingColors {
			get {
				var raw=Get("ContainerAlternatingColors");
				if (!String.IsNullOrEmpty(raw)) try { return Convert.ToBoolean(raw, CultureInfo.InvariantCulture); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "ContainerAlternatingColors"); }
				return false;
			}
			set {
				SetModified("ContainerAlternatingColors", value.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// The setter stores any style, but the getter always returns VisualStyle.Default. A value
		/// that fails to parse is logged, and a successfully parsed non-default style is also
		/// logged and replaced.
		/// </summary>
		public VisualStyle VisualStyle {
			get {
				var raw=CurrentScreenPresentationConfiguration.Get("VisualStyle");
				var vstyle=VisualStyle.Default;
				if (!String.IsNullOrEmpty(raw)) {
					if (Enum.TryParse(raw, out vstyle)) {
					} else {
						logger.DebugFormat("Invalid format stored for {0}, using default value", "VisualStyle");
					}
				}
				if (vstyle!=VisualStyle.Default) {
					logger.DebugFormat("Nur Default wird zurzeit für VisualStyle Unterstützt");
					vstyle=VisualStyle.Default;
				}
				return vstyle;
			}
			set {
				CurrentScreenPresentationConfiguration.SetModified("VisualStyle", value.ToString());
			}
		}

		/// <summary>
		/// Null when nothing is stored in the screen presentation configuration.
		/// </summary>
		public string FullscreenDevice {
			get {
				var raw=CurrentScreenPresentationConfiguration.Get("FullscreenDevice");
				if (!String.IsNullOrEmpty(raw)) return raw;
				return null;
			}
			set {
				CurrentScreenPresentationConfiguration.SetModified("FullscreenDevice", value);
			}
		}

		/// <summary>
		/// True when unset or unparsable; the Boolean text from ToString is accepted by the
		/// invariant-culture parse.
		/// </summary>
		public bool FieldtippsEnabled {
			get {
				var raw=Get("FieldtippsEnabled");
				if (!String.IsNullOrEmpty(raw)) try { return Convert.ToBoolean(raw, CultureInfo.InvariantCulture); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "FieldtippsEnabled"); }
				return true;
			}
			set { SetModified("FieldtippsEnabled", value.ToString()); }
		}

		/// <summary>
		/// Follows the same pattern as FieldtippsEnabled, also defaulting to true.
		/// </summary>
		public bool LastUsedPrintLandscape {
			get {
				var raw=Get("LastUsedPrintLandscape");
				if (!String.IsNullOrEmpty(raw)) try { return Convert.ToBoolean(raw, CultureInfo.InvariantCulture); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "LastUsedPrintLandscape"); }
				return true;
			}
			set { SetModified("LastUsedPrintLandscape", value.ToString()); }
		}

		/// <summary>
		/// The LastUsed paths live in the workstation presentation configuration. The save, open,
		/// Ncm and template paths return null when unset, while the two FileMaker paths return an
		/// empty string.
		/// </summary>
		public string LastUsedSavePath {
			get {
				var raw=CurrentWorkstationPresentationConfiguration.Get("LastUsedSavePath");
				if (!String.IsNullOrEmpty(raw)) return raw;
				return null;
			}
			set { CurrentWorkstationPresentationConfiguration.SetModified("LastUsedSavePath", value); }
		}

		public string LastUsedOpenPath {
			get {
				var raw=CurrentWorkstationPresentationConfiguration.Get("LastUsedOpenPath");
				if (!String.IsNullOrEmpty(raw)) return raw;
				return null;
			}
			set { CurrentWorkstationPresentationConfiguration.SetModified("LastUsedOpenPath", value); }
		}

		public string LastUsedNcmPath {
			get {
				var raw=CurrentWorkstationPresentationConfiguration.Get("LastUsedNcmPath");
				if (!String.IsNullOrEmpty(raw)) return raw;
				return null;
			}
			set { CurrentWorkstationPresentationConfiguration.SetModified("LastUsedNcmPath", value); }
		}

		public string LastUsedFileMakerPath {
			get {
				var raw=CurrentWorkstationPresentationConfiguration.Get("LastUsedFileMakerPath");
				if (!String.IsNullOrEmpty(raw)) return raw;
				return "";
			}
			set { CurrentWorkstationPresentationConfiguration.SetModified("LastUsedFileMakerPath", value); }
		}

		public string LastUsedFileMakerPathDat {
			get {
				var raw=CurrentWorkstationPresentationConfiguration.Get("LastUsedFileMakerPathDat");
				if (!String.IsNullOrEmpty(raw)) return raw;
				return "";
			}
			set { CurrentWorkstationPresentationConfiguration.SetModified("LastUsedFileMakerPathDat", value); }
		}

		/// <summary>
		/// Unlike the FileMaker paths, the filter index is kept in this object's own store; it is 0
		/// when unset or unparsable.
		/// </summary>
		public int LastUsedFileMakerFilterIndex {
			get {
				var raw=Get("LastUsedFileMakerFilterIndex");
				if (!String.IsNullOrEmpty(raw)) try { return Convert.ToInt32(raw, CultureInfo.InvariantCulture); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "LastUsedFileMakerFilterIndex"); }
				return 0;
			}
			set { SetModified("LastUsedFileMakerFilterIndex", value.ToString(CultureInfo.InvariantCulture)); }
		}

		public string LastUsedTemplateFile {
			get {
				var raw=CurrentWorkstationPresentationConfiguration.Get("LastUsedTemplateFile");
				if (!String.IsNullOrEmpty(raw)) return raw;
				return null;
			}
			set { CurrentWorkstationPresentationConfiguration.SetModified("LastUsedTemplateFile", value); }
		}

		/// <summary>
		/// Cache of the deserialized favorites; null means they are not loaded yet, so the getter
		/// parses the stored XML on the next access.
		/// </summary>
		private MenufileItem[] menuFavorites=null;

		public MenufileItem[] MenuFavorites {
			get {
				// An empty array is the fallback: if reading or deserializing the stored XML
				// throws, the failure is logged, nothing is cached and the next access tries
				// again.
				var menu=new MenufileItem[0];
				if (menuFavorites!=null) {
					menu=menuFavorites;
				} else {
					try {
						var xml=new XmlSerializer(typeof(MenufileItem[]));
						using (var reader=new StringReader(Get("MenuFavorites"))) {
							// If the deserialized object is not a MenufileItem[], the as cast
							// gives null, which is returned and leaves the cache unfilled.
							menu=xml.Deserialize(reader) as MenufileItem[];
							menuFavorites=menu;
						}
					} catch (Exception exc) {
						logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "MenuFavorites");
					}
				}
				return menu;
			}
			set {
				// Serializes into a memory stream, rewinds it and reads the text back through the
				// StreamReader that shares the stream. Line breaks are removed so that one line is
				// stored, and the cache takes the given array.
				var xml=new XmlSerializer(typeof(MenufileItem[]));
				using (var ms=new MemoryStream()) {
					using (var sr=new StreamReader(ms)) {
						xml.Serialize(ms, value);
						ms.Position=0;
						SetModified("MenuFavorites", sr.ReadToEnd().Replace(Environment.NewLine, ""));
						menuFavorites=value;
					}
				}
			}
		}

		/// <summary>
		/// Follows the same caching and fallback rules as MenuFavorites, under the MenuRecents key.
		/// </summary>
		private MenufileItem[] menuRecents=null;

		public MenufileItem[] MenuRecents {
			get {
				var menu=new MenufileItem[0];
				if (menuRecents!=null) {
					menu=menuRecents;
				} else {
					try {
						var xml=new XmlSerializer(typeof(MenufileItem[]));
						using (var reader=new StringReader(Get("MenuRecents"))) {
							menu=xml.Deserialize(reader) as MenufileItem[];
							menuRecents=menu;
						}
					} catch (Exception exc) {
						logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "MenuRecents");
					}
				}
				return menu;
			}
			set {
				var xml=new XmlSerializer(typeof(MenufileItem[]));
				using (var ms=new MemoryStream()) {
					using (var sr=new StreamReader(ms)) {
						xml.Serialize(ms, value);
						ms.Position=0;
						SetModified("MenuRecents", sr.ReadToEnd().Replace(Environment.NewLine, ""));
						menuRecents=value;
					}
				}
			}
		}

		/// <summary>
		/// Read-only; built from the single value stored under *DDXP, or null when that value is
		/// empty.
		/// </summary>
		public ConfigOSP OSPConfig {
			get {
				var raw=Get("*DDXP");
				if (!String.IsNullOrEmpty(raw)) {
					// Padding to 19 characters keeps all three Substring calls in range for short
					// values. Characters 0-7 become Adressnummer without trimming, 8-17 become
					// Password after trimming, and 18 sets IsDefault only when it is 1; anything
					// past 19 characters is ignored. For example, a 12-character value gives a
					// four-character Password and IsDefault false.
					var padded=raw.PadRight(19);
					return new ConfigOSP {
						Adressnummer=padded.Substring(0, 8),
						Password=padded.Substring(8, 10).Trim(),
						IsDefault=padded.Substring(18, 1)=="1"
					};
				}
				return null;
			}
		}
	}
}
