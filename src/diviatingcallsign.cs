/*
 * Pairs an airline with a callsign and gives each instance a new Guid and a UTC creation time. All
 * four are XML attributes, and the Id and TimestampText setters replace the generated values when
 * an instance is read.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace EditVoicepack
{
	public class DiviatingCallsign
	{
		private string airline;
		private string callsign;
		private Guid id = System.Guid.NewGuid();
		private DateTime timestamp = DateTime.UtcNow;

		public DiviatingCallsign()
		{}

		public DiviatingCallsign(string airline, string callsign)
		{
			this.airline = airline;
			this.callsign = callsign;
		}

		[XmlAttribute("airline")]
		public string Airline
		{
			get { return airline; }
			set { airline = value; }
		}

		[XmlAttribute("callsign")]
		public string Callsign
		{
			get { return callsign; }
			set { callsign = value; }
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
				// In a custom format string ':' is the culture's time separator, so the format
				// uses underscores and then replaces them to get literal colons, e.g.
				// "T14:05:09Z". The setter parses the text and converts it back to UTC.
				return Timestamp.ToString("yyyy-MM-ddTHH_mm_ssZ").Replace("_",":");
			}
			set 
			{
				Timestamp = Convert.ToDateTime(value).ToUniversalTime();
			}
		}

	}
}
