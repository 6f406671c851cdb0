/*
 * Refers to a group by its GuidId and stores a UTC timestamp that defaults to creation time,
 * written as the "idref" and "timestamp" attributes. Equality, hash code and ordering all use only
 * the id, so two records for one group are equal whatever their timestamps.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace EditVoicepack
{
	public class DeletedGroup : IComparable
	{
		private GuidId guidId;
		private DateTime timestamp = DateTime.UtcNow;

		public DeletedGroup()
		{}

		public DeletedGroup(Group g)
		{
			this.guidId = g.GuidId;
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

		public int CompareTo(object obj)
		{
			// Orders records by id text. A non-DeletedGroup argument makes the cast throw.
			return GuidIdText.CompareTo(((DeletedGroup)obj).GuidIdText);
		}

		public override bool Equals(object obj)
		{
			DeletedGroup obj2 = (obj as DeletedGroup);
			if (obj2 == null)
				return false;

			return guidId.Equals(obj2.guidId);
		}

		public override int GetHashCode()
		{
			return guidId.GetHashCode();
		}
	}
}
