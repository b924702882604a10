/*
 * Holds logging settings bound from XML attributes. The enabled flag is serialized only as text
 * through EnabledText, and Validate rejects enabled logging with no target.
 */
using System;
using System.Xml.Serialization;

namespace Crawler
{
	[Serializable()]
	public class LoggingConfiguration
	{
		#region member fields

		private string connectionString;
		private string fileName;
		private bool enabled;

		#endregion

		#region properties

		[XmlAttribute("connectionString")]
		public string ConnectionString
		{
			set { this.connectionString = value; }
			get { return connectionString; }
		}

		[XmlAttribute("fileName")]
		public string FileName
		{
			set { this.fileName = value; }
			get { return fileName; }
		}

		[XmlIgnore]
		public bool Enabled
		{
			set { this.enabled = value; }
			get { return enabled; }
		}

		[XmlAttribute("enabled")]
		public string EnabledText
		{
			set
			{
				// Case-insensitive, so "Yes" or "TRUE" enable logging and any other text disables
				// it; a null value throws from ToLower.
				this.enabled = value.ToLower().Equals("true") || value.ToLower().Equals("yes");
			}
			get
			{
				return this.enabled ? "true" : "false";
			}
		}

		#endregion

		public void Validate()
		{
			// Only null counts as missing, so an empty string still passes as a target.
			if(this.enabled && this.connectionString == null && this.fileName == null)
			{
				throw new CrawlerException("In order to enable logging, either a database connection string or a log file name has to be specified.");
			}
		}
	}
}
