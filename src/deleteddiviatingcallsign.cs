/*
 * Holds a Guid reference and the UTC time the record was made. Both are written as the XML
 * attributes "idref" and "timestamp", and XmlSerializer sees the timestamp only through its text
 * form.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace EditVoicepack
{
	public class DeletedDiviatingCallsign
	{
		private Guid id;
		private DateTime timestamp = DateTime.UtcNow;

		public DeletedDiviatingCallsign()
		{}

		public DeletedDiviatingCallsign(Guid id)
		{
			this.id = id;
		}

		[XmlAttribute("idref")]
		public Guid Id
		{
			get { return id; }
			set { id = value; }
		}

		[XmlIgnore()]
		public DateTime Timestamp
		{
			get { return timestamp; }
			set { timestamp = value; }
		}

		[XmlAttribute("timestamp")]
		public string TimestampText
		{
			get 
			{
				return Timestamp.ToString("yyyy-MM-ddTHH_mm_ssZ").Replace("_",":");
			}
			set 
			{
				Timestamp = Convert.ToDateTime(value).ToUniversalTime();
			}
		}
	}
}
