/*
 * Node in a tree of groups that owns child groups and a Modifications collection, and round-trips
 * through XmlSerializer as attributes plus nested "group" elements. Edits to name, comment, id or
 * prefix set Timestamp to the current UTC time. The value read from XML is kept aside so it can be
 * restored. Include state flows down to children and exclusive siblings, and validation errors
 * flow up, with the group's own event raised only when it gains its first error or loses its last.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace EditVoicepack
{
	[XmlType(Namespace="html://voicepack-author.example/FlightSimulator/EditVoicepack",
		TypeName="group")]
	public class Group : ICloneable
	{
		#region Serialized properties
		private string name;
		private GuidId guidId = EditVoicepack.GuidId.NewGuid();
		private Group parent = null;
		private DateTime timestamp = DateTime.MinValue;
		/// <summary>
		/// Timestamp exactly as read. Setters that run later overwrite timestamp, and
		/// ResetDeserializedTimestamp copies this value back.
		/// </summary>
		private DateTime firstTimestamp = System.DateTime.MinValue;
		private string comment = "";
		private string identifierPrefix = null;

		[XmlIgnore]
		public Group Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		[XmlIgnore()]
		public DateTime Timestamp
		{
			get { return timestamp; }
			set { timestamp = value; }
		}

		public void ResetDeserializedTimestamp()
		{
			timestamp = firstTimestamp;
		}

		[XmlAttribute("timestamp")]
		public string TimestampText
		{
			get 
			{
				// MinValue means never stamped. Returning null leaves the attribute out, and a
				// missing attribute leaves MinValue when read back.
				if (timestamp == DateTime.MinValue)
					return null;

				return Timestamp.ToString("yyyy-MM-ddTHH_mm_ssZ").Replace("_",":");
			}
			set 
			{
				DateTime dt;
				if (value == null)
					dt = DateTime.MinValue;
				else
					dt = Convert.ToDateTime(value).ToUniversalTime();

				firstTimestamp = dt;
				Timestamp = dt;
			}
		}

		[XmlIgnore]
		public GuidId GuidId
		{
			get { return guidId; }
			set
			{
				Timestamp = System.DateTime.UtcNow;
				guidId = value;
			}
		}

		[XmlAttribute("id")]
		public string GuidIdText
		{
			get { return guidId.ToString(); }
			set { GuidId = new GuidId(value); }
		}

		[XmlAttribute("name")]
		public string Name
		{
			get { return name; }
			set 
			{ 
				Timestamp = System.DateTime.UtcNow; 
				name = value;
			}			
		}

		[XmlAttribute("comment")]
		public string Comment
		{
			get { return comment; }
			set 
			{
				Timestamp = System.DateTime.UtcNow; 
				comment = value;
			}
		}
		
		[XmlAttribute("identifierprefix")]
		public string IdentifierPrefix
		{
			get { return identifierPrefix=="" ? null : identifierPrefix; }
			set
			{
				Timestamp = System.DateTime.UtcNow;
				identifierPrefix = value;
			}
		}
		
		Groups groups = null;
		[XmlElement("group", typeof(Group))]
		public Groups Items
		{
			// Created on first use, subscribed to child validation changes and made their Parent.
			// With no setter, XmlSerializer reaches the list through this getter.
			get 
			{
				if (groups == null)
				{
					groups = new Groups();
					groups.ValidationStateChanged += new ValidationStateChangedDelegate(
						this.OnValidationStateChanged);
					groups.Parent = this;
				}

				return groups; 
			}
		}

		IncludedStates includedState = IncludedStates.Default;
		[XmlAttribute("included")]
		public IncludedStates IncludedState
		{
			get { return includedState; }
			set
			{
				// Under an exclusive parent, any state other than Excluded first sets every
				// sibling to Excluded, each through its own setter. Setting the current value does
				// nothing.
				if (includedState != value)
				{
					if (Parent != null && Parent.ChildNodesExclusive && value != IncludedStates.Excluded)
						foreach (Group g in Parent.Items)
							if (!object.ReferenceEquals(g, this))
								g.IncludedState = IncludedStates.Excluded;

					Timestamp = System.DateTime.UtcNow;
					includedState = value;
					ReportIncludeStateChange();
				}
			}
		}

		bool childNodesExclusive = false;
		[XmlAttribute("childnodesexclusive")]
		public bool ChildNodesExclusive
		{
			get { return childNodesExclusive; }
			set { childNodesExclusive = value; }
		}

		bool childNodesRegions = false;
		[XmlAttribute("childnodesregions")]
		public bool ChildNodesRegions
		{
			get { return childNodesRegions; }
			set { childNodesRegions = value; }
		}
		#endregion

		public Group()
		{
			modifications.ValidationStateChanged += new ValidationStateChangedDelegate(
				this.OnValidationStateChanged);
		}

		public event IncludeStateChangedDelegate IncludeStateChanged;

		/// <summary>
		/// Recursively propagate include state change events.
		/// </summary>
		private void ReportIncludeStateChange()
		{
			// Children re-report only when effective inclusion differs from the last report, or on
			// the first call. The event also fires when the state enters or leaves Default. For
			// example, going from Default to Excluded flips IsIncluded to false, so every child
			// re-reports and the event fires.
			bool changed = false;
			if (this.IsIncluded != includeReported || firstTimeReport)
			{
				foreach (Group g in Items)
					g.ReportIncludeStateChange();
				foreach (Modification m in Modifications)
					m.ReportIncludeStateChange();
				changed = true;
			}

			bool currentDefaultReported = (includedState == IncludedStates.Default);
			if (currentDefaultReported != defaultReported)
				changed = true;

			if (changed || firstTimeReport)
			{
				if (IncludeStateChanged != null)
					IncludeStateChanged(this);
			}

			defaultReported = currentDefaultReported;
			includeReported = IsIncluded;
			firstTimeReport = false;
		}

		bool defaultReported = false;
		bool includeReported = false;
		bool firstTimeReport = true;

		[XmlIgnore]
		public Modifications Modifications
		{
			get { return modifications; }
		}

		[XmlIgnore]
		public int Count
		{
			get { return Items.Count; }
		}

		[XmlIgnore]
		public Group this[int index]
		{
			get { return Items[index]; }
		}

		[XmlIgnore]
		public bool IsIncluded
		{
			get
			{
				// Default counts as included whatever the parent's state is.
				if (IncludedState == IncludedStates.Default)
					return true;
				if (IncludedState == IncludedStates.Excluded)
					return false;
				// Any state other than Default and Excluded follows the parent; without a Parent
				// (top level, or not yet linked while being read) the group counts as included.
				return Parent == null || Parent.IsIncluded;
			}
		}

		#region Errors 
		Modifications modifications = new Modifications();

		int validationErrorCount = 0;

		[XmlIgnore]
		public bool ValidationError
		{
			get {return validationErrorCount>0;}
		}

		public event ValidationStateChangedDelegate ValidationStateChanged;

		/// <summary>
		/// The sender is the Groups list or the Modifications collection. Any other sender fails
		/// the cast.
		/// </summary>
		private void OnValidationStateChanged(object sender)
		{
			bool status = false;
			if (sender is Groups)
				status = ((Groups)sender).ValidationError;
			else
				status = ((Modifications)sender).ValidationError;

			if (status)
				AddValidationError();
			else
				RemoveValidationError();
		}

		/// <summary>
		/// Events fire only on 0→1 and 1→0. For example: groups report an error (1, event),
		/// modifications report one (2, silent), groups clear (1, silent), modifications clear (0,
		/// event).
		/// </summary>
		private void AddValidationError()
		{
			validationErrorCount++;
			if (validationErrorCount==1 && ValidationStateChanged!=null)
				ValidationStateChanged(this);
		}

		private void RemoveValidationError()
		{
			validationErrorCount--;
			if (validationErrorCount==0 && ValidationStateChanged!=null)
				ValidationStateChanged(this);
		}
		#endregion

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Deep copy through an XML round trip. Setters run during Deserialize stamp the current
		/// time, so the read timestamps are restored for the copy and its child groups. Parent is
		/// not serialized, so it is copied by reference.
		/// </summary>
		public object Clone()
		{
			MemoryStream ms = new MemoryStream();

			XmlSerializer xs = new XmlSerializer(typeof(Group));
			xs.Serialize(ms, this);
			
			ms.Seek(0, SeekOrigin.Begin);
			Group c = (Group)xs.Deserialize(ms);
			c.ResetDeserializedTimestamp();
			c.Items.ResetDeserializedTimestamps();
			c.Parent = Parent;
			return c;
		}
	}
}
