using System;
using System.Globalization;

namespace ELVAZO.NetworkClient.Model
{
	/// <summary>
	/// Provides gui specific functionalities for special mask fields like mailfunc and hints of account administration dialog
	/// </summary>
	public class ConfigPresentationMaskField
	{
		private static readonly ITelnoNoLog logger = TelnoNoLogger.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

		private ConfigPresentationMask maskPresentationConfig = null;
		private ScreenField field = null;

		public ConfigPresentationMaskField(ConfigPresentationMask maskPresentationConfig, ScreenField field)
			: base()
		{
			this.maskPresentationConfig = maskPresentationConfig;
			this.field = field;
		}

		/// <summary>
		/// Show or hide the helpline for hints
		/// </summary>
		public bool HelpLineVisible {
			get {
				string s = maskPresentationConfig.GetField(field, "HelpLineVisible");
				if (!String.IsNullOrEmpty(s))
				{
					try { return Convert.ToBoolean(s, CultureInfo.InvariantCulture); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "HelpLineVisible"); }
				}
				return false;
			}
			set {
				maskPresentationConfig.SetFieldModified(field, "HelpLineVisible", value.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Gets or sets the dockposition of the helpline
		/// </summary>
		public int HelpLinePosition {
			get {
				string s = maskPresentationConfig.GetField(field, "HelpLinePosition");
				if (!String.IsNullOrEmpty(s))
				{
					try { return Convert.ToInt32(s, NumberFormatInfo.InvariantInfo); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "HelpLinePosition"); }
				}
				return 0;
			}
			set {
				maskPresentationConfig.SetFieldModified(field, "HelpLinePosition", value.ToString(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		/// Enables or disables wordwrap if textbox is multiline
		/// </summary>
		public bool WordWrap {
			get {
				string s = maskPresentationConfig.GetField(field, "WordWrap");
				if (!String.IsNullOrEmpty(s))
				{
					try { return Convert.ToBoolean(s, CultureInfo.InvariantCulture); }
					catch (Exception exc) { logger.DebugFormatException(exc, "Invalid format stored for {0}, using default value", "WordWrap"); }
				}
				return true;
			}
			set {
				maskPresentationConfig.SetFieldModified(field, "WordWrap", value.ToString(CultureInfo.InvariantCulture));
			}
		}

	}
}
