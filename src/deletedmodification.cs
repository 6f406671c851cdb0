/*
 * Stores a modification's GuidId and a UTC timestamp set at creation. Both are written as the
 * "idref" and "timestamp" XML attributes through text properties that parse the values back when
 * read.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace EditVoicepack
{
	public class DeletedModification
	{
		private GuidId guidId;
		private DateTime timestamp = DateTime.UtcNow;

		public DeletedModification()
		{}

		public DeletedModification(Modification mod)
		{
			this.guidId = mod.GuidId;
		}

		[XmlIgnore]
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

		[XmlIgnore]
		public GuidId GuidId
		{
			get { return guidId; }
			set { guidId = value; }
		}

		[XmlAttributeAttribute("idref")]
		public string GuidIdText
		{
			get { return guidId.ToString(); }
			set { guidId = new GuidId(value); }
		}
	}
}
