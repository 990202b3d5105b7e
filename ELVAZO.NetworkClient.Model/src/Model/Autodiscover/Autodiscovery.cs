/*
 * Maps an XML document whose root element is elvazo_autodiscovery onto objects through
 * XmlSerializer attributes. The root holds repeated server elements and a date attribute. Each
 * server holds repeated library elements and the name, ip, port, description and adservice
 * attributes. Each library carries a name, a decimal version and a description. The date stays raw
 * text until the Date property parses it on demand.
 */
namespace ELVAZO.NetworkClient.Model.Autodiscover {
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlRootAttribute("elvazo_autodiscovery", Namespace="", IsNullable=false)]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class Autodiscovery {
		
		/// <summary>
		/// Each server element sits directly under the root and is collected here, because the
		/// property uses XmlElement and no wrapping array element.
		/// </summary>
		private AutodiscoveryServer[] serversField;
		
		/// <summary>
		/// Kept as raw text so that a malformed date cannot fail XML loading; only reading Date can
		/// throw.
		/// </summary>
		private string dateField;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("server")]
		public AutodiscoveryServer[] Servers {
			get {
				return this.serversField;
			}
			set {
				this.serversField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("date")]
		public string DateString {
			get {
				return this.dateField;
			}
			set {
				this.dateField = value;
			}
		}


		/// <summary>
		/// XmlIgnore keeps this read-only, computed value out of serialization.
		/// </summary>
		[XmlIgnore]
		public DateTime Date {
			get {
				// Expects exactly fourteen digits in the pattern yyyyMMddHHmmss. Other text throws
				// FormatException, a missing attribute throws ArgumentNullException, and the
				// result has an unspecified DateTimeKind.
				return DateTime.ParseExact(DateString, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
			}
		}

	}

	/// <remarks/>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class AutodiscoveryServer {
		
		/// <summary>
		/// Library elements repeat directly under their server element, with no wrapper.
		/// </summary>
		private AutodiscoveryLibrary[] librariesField;
		
		private string nameField;
		
		private string ipField;
		
		/// <summary>
		/// An attribute value that is not an integer makes deserialization throw; a missing
		/// attribute leaves 0.
		/// </summary>
		private int portField;
		
		private string descriptionField;
		
		/// <summary>
		/// Filled from the adservice attribute.
		/// </summary>
		private string authenticationServiceUrlField;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("library")]
		public AutodiscoveryLibrary[] Libraries {
			get {
				return this.librariesField;
			}
			set {
				this.librariesField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("name")]
		public string Name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("ip")]
		public string IP {
			get {
				return this.ipField;
			}
			set {
				this.ipField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("port")]
		public int Port {
			get {
				return this.portField;
			}
			set {
				this.portField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("description")]
		public string Description {
			get {
				return this.descriptionField;
			}
			set {
				this.descriptionField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("adservice")]
		public string AuthenticationServiceUrl {
			get {
				return this.authenticationServiceUrlField;
			}
			set {
				this.authenticationServiceUrlField = value;
			}
		}
	}
	
	/// <remarks/>
	[System.SerializableAttribute()]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
	public partial class AutodiscoveryLibrary {
		
		private string nameField;
		
		/// <summary>
		/// XmlSerializer reads this culture-invariantly, so the decimal separator is always '.'.
		/// </summary>
		private decimal versionField;
		
		private string descriptionField;

		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("name")]
		public string Name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("version")]
		public decimal Version {
			get {
				return this.versionField;
			}
			set {
				this.versionField = value;
			}
		}
		
		/// <remarks/>
		[System.Xml.Serialization.XmlAttributeAttribute("description")]
		public string Description {
			get {
				return this.descriptionField;
			}
			set {
				this.descriptionField = value;
			}
		}
	}

}
