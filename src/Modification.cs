/*
 * Holds one voicepack modification (identifier, variation, author, comment, voices, group
 * references and validation state) and a collection of modifications keyed by GuidId. Inclusion
 * resolves an explicit Included or Excluded first and otherwise asks the referenced groups,
 * raising IncludeStateChanged only when the combined state code changes. Setting the violation or
 * ignored-code arrays recomputes the modification's error flag, and each flip raises
 * ValidationStateChanged. The collection subscribes to that event and keeps a count of members in
 * error, raising its own event when the count crosses between zero and one. The modification can
 * also be written to and read from a standalone custom_voicepack_modifications XML document.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;

namespace EditVoicepack
{
	/// <summary>
	/// The include state a user gives a modification or a group; Default defers to the groups.
	/// </summary>
	public enum IncludedStates
	{
		Default,
		Included,
		Excluded
	}

	/// <summary>
	/// These delegates carry only the sender, so handlers must read the new state back from the
	/// sender.
	/// </summary>
	public delegate void IncludeStateChangedDelegate(object sender);
	public delegate void ValidationStateChangedDelegate(object sender);
	public delegate void ModificationCollectionChangedDelegate(object sender);

	#region Modification class

	/// <summary>
	/// Modification class.
	/// </summary>
	[XmlType("modification", Namespace="html://voicepack.example/FlightSimulator/EditVoicepack")]
	public class Modification: IComparable
	{
		//
		// Private members
		//
		private GuidId guidId = GuidId.NewGuid();
		private IncludedStates includedState = IncludedStates.Default;
		private IncludeStateChangedDelegate includeStateChanged;
		/// <summary>
		/// Last state code passed through ReportIncludeStateChange. -1 matches none of the codes 0
		/// to 3, so the first report raises the event whenever a handler is attached.
		/// </summary>
		private int includeStateReported = -1;
		private DateTime timestamp = DateTime.UtcNow;
		private string identifier;
		private bool useVariation = false;
		private int variation = 0;
		private	string author = "";
		private	string comment = "";
		private GroupReferences groupReferences = new GroupReferences();
		private Voices voices = new Voices();
		Request request = null;
		/// <summary>
		/// Stays null until assigned. UpdateValidateStatus does nothing while this array or
		/// ignoredValidations is null.
		/// </summary>
		private Validator[] validationViolations = null;
		private string[] ignoredValidations = null;
		private bool validationError = false;
		private ValidationStateChangedDelegate validationStateChanged;

		public Modification()
		{
		}

		#region Events
		public event IncludeStateChangedDelegate IncludeStateChanged
		{
			add
			{
				includeStateChanged += value;
			}
			remove
			{
				includeStateChanged -= value;
			}
		}
		#endregion

		#region Properties

		#region GuidId
		[XmlIgnore]
		public GuidId GuidId
		{
			get
			{
				return guidId;
			}
			set
			{
				guidId = value;
			}
		}

		/// <summary>
		/// GuidOfMod (serializable)
		/// </summary>
		[XmlAttribute("id")]
		public string GuidIdText
		{
			get
			{
				return guidId.ToString();
			}
			set
			{
				// Parses the text into a new GuidId. Clone uses this property to give the copy the
				// same id.
				guidId = new GuidId(value);
			}
		}
		#endregion

		#region IncludedState
		/// <summary>
		/// IncludedState
		/// </summary>
		[XmlAttribute("included")]
		public IncludedStates IncludedState
		{
			get
			{
				return includedState;
			}
			set
			{
				// Reports only on a real change, so assigning the current value raises nothing.
				if (includedState != value)
				{
					includedState = value;
					ReportIncludeStateChange();
				}
			}
		}

		public bool IsIncluded
		{
			get
			{
				// An explicit state wins. Default counts as included if any referenced group is
				// included, and a modification with no group references is not included.
				if (IncludedState == IncludedStates.Excluded)
					return false;
				if (IncludedState == IncludedStates.Included)
					return true;
				foreach (GroupReference r in GroupReferences)
					if (r.Group.IsIncluded)
						return true;
				return false;
			}
		}

		internal void ReportIncludeStateChange()
		{
			// Bit 1 means included and bit 2 means Default. For example, Default and included
			// through a group gives 3, and switching to Excluded gives 0, so the event fires.
			// Included to Default with an including group goes from 1 to 3 and also fires, even
			// though IsIncluded stays true.
			int newIncludeState = 0;
			if (IsIncluded)
				newIncludeState += 1;
			if (IncludedState == IncludedStates.Default)
				newIncludeState += 2;
			if (newIncludeState != includeStateReported && includeStateChanged != null)
				includeStateChanged(this);
			// Updated even when no handler is attached, so a handler added later hears only later
			// changes.
			includeStateReported = newIncludeState;
		}
		#endregion

		#region Timestamp
		[XmlIgnore]
		public DateTime Timestamp
		{
			get
			{
				return timestamp;
			}
			set
			{
				timestamp = value;
			}
		}

		/// <summary>
		/// Timestamp (serializable)
		/// </summary>
		[XmlAttribute("timestamp")]
		public string TimestampText
		{
			get
			{
				// In a custom format string ':' is the culture's time separator, so underscores
				// are written and then replaced to get literal colons.
				return Timestamp.ToString("yyyy-MM-ddTHH_mm_ssZ").Replace("_", ":");
			}
			set
			{
				// The trailing Z makes the parse return local time, and ToUniversalTime converts
				// it back to UTC.
				Timestamp = Convert.ToDateTime(value).ToUniversalTime();
			}
		}
		#endregion

		#region Identifier
		/// <summary>
		/// Identifier
		/// </summary>
		[XmlAttribute("identifier")]
		public string Identifier
		{
			get
			{
				return identifier;
			}
			set
			{
				// Strips the 8-character "SPECIAL " prefix, so "SPECIAL ROGER" is stored as
				// "ROGER". A stored value without a space is then reported as SPECIAL by
				// IdentifierType.
				if (value.StartsWith("SPECIAL "))
					identifier = value.Substring(8);
				else
					identifier = value;
			}
		}

		[XmlIgnore]
		public string IdentifierType
		{
			get
			{
				// The type is the text before the first space, for example "AIRLINE" from "AIRLINE
				// UNITED", and a value with no space is special. Identifier must be set before
				// reading.
				int i = Identifier.IndexOf(' ');
				if (i < 0)
					return "SPECIAL";
				return Identifier.Substring(0, i);
			}
		}

		[XmlIgnore]
		public string IdentifierName
		{
			get
			{
				int i = Identifier.IndexOf(' ');
				if (i < 0)
					return Identifier;
				return Identifier.Substring(Identifier.IndexOf(' ') + 1);
			}
			set
			{
				// Keeps the current type. A special name has its spaces removed so that it still
				// reads as SPECIAL. Otherwise the type is prefixed, so with type AIRPORT the value
				// "KSEA" becomes "AIRPORT KSEA".
				if (IdentifierType == "SPECIAL")
					Identifier = value.Replace(" ", "");
				else
					Identifier = IdentifierType + " " + value;
			}
		}
		#endregion

		#region UseVariation
		/// <summary>
		/// UseVariation
		/// </summary>
		[XmlAttribute("use_variation")]
		public bool UseVariation
		{
			get
			{
				return useVariation;
			}
			set
			{
				useVariation = value;
			}
		}
		#endregion

		#region Variation
		/// <summary>
		/// Variation
		/// </summary>
		[XmlAttribute("variation")]
		public int Variation
		{
			get
			{
				return variation;
			}
			set
			{
				// Real variations range from 0 to 15. CompareTo uses 16 for "no variation", which
				// sorts it after all of them.
				if (value < 0 || value > 15)
					throw new ArgumentOutOfRangeException("The variation must be between 0 and 15 (both inclusive)");
				variation = value;
			}
		}

		/// <summary>
		/// Author
		/// </summary>
		[XmlElement("author")]
		public string Author
		{
			get
			{
				return author;
			}
			set
			{
				author = value;
			}
		}
		#endregion

		#region Comment
		/// <summary>
		/// Comment
		/// </summary>
		[XmlElement("comment")]
		public string Comment
		{
			get
			{
				return comment;
			}
			set
			{
				comment = value;
			}
		}
		#endregion

		#region GroupReferences
		/// <summary>
		/// GroupReferences
		/// </summary>
		[XmlArray("groupreferences"), XmlArrayItem("groupreference", typeof(GroupReference))]
		public GroupReferences GroupReferences
		{
			get
			{
				return groupReferences;
			}
			set
			{
				groupReferences = value;
			}
		}
		#endregion

		#region Voices
		/// <summary>
		/// Voices
		/// </summary>
		[XmlArray("voices"), XmlArrayItem("voice", typeof(Voice))]
		public Voices Voices
		{
			get
			{
				return voices;
			}
			set
			{
				voices = value;
			}
		}
		#endregion

		#region Request
		/// <summary>
		/// Request
		/// </summary>
		[XmlElement("request")]
		public Request Request
		{
			get
			{
				return request;
			}
			set
			{
				request = value;
			}
		}
		#endregion

		#region ValidationViolations
		[XmlIgnore]
		public Validator[] ValidationViolations
		{
			get
			{
				return validationViolations;
			}
			set
			{
				validationViolations = value;
				// Recomputes the error flag and also prunes ignored codes that no longer match any
				// violation.
				UpdateValidateStatus();
			}
		}
		#endregion

		#region IgnoredValidations
		/// <summary>
		/// IgnoredValidations
		/// </summary>
		[XmlArray("ignoredvalidations"), XmlArrayItem("validationcode", typeof(string))]
		public string[] IgnoredValidations
		{
			get
			{
				return ignoredValidations;
			}
			set
			{
				ignoredValidations = value;
				// Because of the pruning, reading IgnoredValidations back may return fewer codes
				// than were assigned.
				UpdateValidateStatus();
			}
		}
		#endregion

		#region ActiveValidationViolations
		[XmlIgnore]
		public Validator[] ActiveValidationViolations
		{
			get
			{
				// Replaces null through the property rather than the field, so the status
				// calculation runs once. This getter enumerates validationViolations directly and
				// expects it to have been set.
				if (ignoredValidations == null)
					IgnoredValidations = new string[]{};
				ArrayList arrayList = new ArrayList();
				foreach (Validator v in validationViolations)
				{
					bool ignored = false;
					if (ignoredValidations != null)
					{
						foreach (String ignoredCode in ignoredValidations)
						{
							if (ignoredCode == v.Code)
							{
								ignored = true;
								break;
							}
						}
						// Keeps a violation unless it can be overridden and its code is ignored,
						// matching the rule UpdateValidateStatus uses for the error flag.
						if (!v.CanOverride || !ignored)
							arrayList.Add(v);
					}
				}
				// Sorted with Validator's own comparison.
				arrayList.Sort();
				return (Validator[])arrayList.ToArray(typeof(Validator));
			}
		}
		#endregion

		#region ValidationError
		[XmlIgnore]
		public bool ValidationError
		{
			get
			{
				// The lazy empty list makes the first read compute the flag if violations were
				// assigned earlier.
				if (ignoredValidations == null)
					IgnoredValidations = new string[]{};
				return validationError;
			}
		}
		#endregion

		#endregion

		public Modification Clone()
		{
			// The copy gets the same content and GuidId with cloned voice and group lists. Include
			// state, timestamp, Request and validation data keep a new instance's defaults.
			// Because the GuidId is shared, the clone cannot go into the same Modifications
			// collection as the original.
			Modification clone = new Modification();

			clone.Author = Author;
			clone.Comment = Comment;
			clone.Identifier = Identifier;
			clone.UseVariation = UseVariation;
			clone.Variation = Variation;
			clone.GuidIdText = GuidIdText;
			clone.Voices = Voices.Clone();
			clone.GroupReferences = GroupReferences.Clone();

			return clone;
		}

		/// <summary>
		/// Copies the content but keeps this instance's own GuidId. Identifier goes through its
		/// setter, so any SPECIAL prefix handling applies again.
		/// </summary>
		public void CopyFrom(Modification source)
		{
			Author = source.Author;
			Comment = source.Comment;
			Identifier = source.Identifier;
			UseVariation = source.UseVariation;
			Variation = source.Variation;
			Voices = source.Voices.Clone();
			GroupReferences = source.GroupReferences.Clone();
		}

		public string GetDisplayType()
		{
			switch (IdentifierType)
			{
				case "AIRLINE":
					return "Callsign";
				case "AGENT_NAME":
					return "Agent name";
				case "AIRPORT":
					return "Airport (ICAO)";
				case "ATC_NAME":
					return "Manufacturer";
				case "AC_MODEL":
					return "Aircraft Model";
				default:
					return "Special";
			}
		}

		#region UpdateValidateStatus()
		/// <summary>
		/// Does nothing until both arrays exist. Ignored codes that no longer match any violation
		/// are pruned. An error remains while any violation's code is not ignored or a violation
		/// cannot be overridden, and an empty violation list means no error.
		/// </summary>
		private void UpdateValidateStatus()
		{
			if (validationViolations == null)
				return;
			if (ignoredValidations == null)
				return;
			ArrayList newIgnoredValidations = new ArrayList();
			foreach (String ignoredCode in ignoredValidations)
			{
				bool relevant = false;
				foreach (Validator v in validationViolations)
				{
					if (v.Code == ignoredCode)
					{
						relevant = true;
						break;
					}
				}
				if (relevant)
					newIgnoredValidations.Add(ignoredCode);
			}
			// Assigns the field, not the property, because the property setter would call this
			// method again.
			ignoredValidations = (string[])newIgnoredValidations.ToArray(typeof(string));

			bool newValidationError = false;
			foreach (Validator v in validationViolations)
			{
				// For example, violations A (can override) and B (cannot) with ignored codes {A,
				// B, C}: C is pruned, and B still sets an error because it cannot be overridden.
				if (!v.CanOverride || !newIgnoredValidations.Contains(v.Code))
				{
					newValidationError = true;
					break;
				}
			}

			// Raises the event only on a flip. Modifications counts errors from these events and
			// relies on each one being a transition.
			if (validationError != newValidationError)
			{
				validationError = newValidationError;
				if (validationStateChanged != null)
					validationStateChanged(this);
			}
		}
		#endregion

		public event ValidationStateChangedDelegate ValidationStateChanged
		{
			add
			{
				validationStateChanged += value;
			}
			remove
			{
				validationStateChanged -= value;
			}
		}

		// XML manipulation methods

		#region WriteToV10Format
		/// <summary>
		/// WriteToV10Format
		/// </summary>
		/// <param name="path"></param>
		public void WriteToV10Format(string path)
		{
			XmlDocument xmlDoc = new XmlDocument();
			// The root holds exactly one custom_modification element.
			XmlElement xmlRoot = (XmlElement)xmlDoc.AppendChild(xmlDoc.CreateElement("custom_voicepack_modifications"));

			// Create a new XmlElement containing the modification.
			XmlElement xmlMod = xmlDoc.CreateElement("custom_modification");

			// Simple attributes
			CreateXmlAttribute(xmlDoc, xmlMod, "identifier", Identifier);
			// Bool and int values are written with ToString, for example "True". ReadFromV10Format
			// reads them back with Convert.
			CreateXmlAttribute(xmlDoc, xmlMod, "use_variation", UseVariation);
			CreateXmlAttribute(xmlDoc, xmlMod, "variation", Variation);
			AppendSimpleXmlElement(xmlDoc, xmlMod, "author", Author);
			AppendSimpleXmlElement(xmlDoc, xmlMod, "comment", Comment);

			// voices
			XmlElement voicesEl = (XmlElement)xmlMod.AppendChild(xmlDoc.CreateElement("voices"));
			foreach (Voice voice in Voices)
			{
				XmlElement voiceEl;
				voiceEl = (XmlElement)voicesEl.AppendChild(xmlDoc.CreateElement("voice"));
				CreateXmlAttribute(xmlDoc, voiceEl, "name", voice.Name);
				CreateXmlAttribute(xmlDoc, voiceEl, "phrase", voice.Phrase);
				// Empty segment and marker lists are left out, and the reader treats a missing
				// element as an empty list.
				if (voice.SoundSegments.Count > 0)
				{
					XmlElement segmentsEl;
					segmentsEl = (XmlElement)voiceEl.AppendChild(xmlDoc.CreateElement("sound_segments"));
					foreach (SoundSegment segment in voice.SoundSegments)
					{
						XmlElement segmentEl = (XmlElement)segmentsEl.AppendChild(xmlDoc.CreateElement("sound_segment"));
						CreateXmlAttribute(xmlDoc, segmentEl, "identifier", segment.Identifier);
						CreateXmlAttribute(xmlDoc, segmentEl, "start_sample", segment.StartSample);
						CreateXmlAttribute(xmlDoc, segmentEl, "end_sample", segment.EndSample);
						CreateXmlAttribute(xmlDoc, segmentEl, "variation", segment.Variation);
					}
				}
				if (voice.WaveMarkers.Count > 0)
				{
					XmlElement markersEl;
					markersEl = (XmlElement)voiceEl.AppendChild(xmlDoc.CreateElement("wave_markers"));
					foreach (WaveMarker segment in voice.WaveMarkers)
					{
						XmlElement segmentEl = (XmlElement)markersEl.AppendChild(xmlDoc.CreateElement("wave_marker"));
						CreateXmlAttribute(xmlDoc, segmentEl, "position", segment.Position);
						// The marker's position is an attribute, and its name is the element text.
						segmentEl.InnerText = segment.Name;
					}
				}
			}

			// Add the mod to the document
			xmlRoot.AppendChild(xmlMod);

			// Save the document.
			xmlDoc.Save(path);
		}

		private void CreateXmlAttribute(XmlDocument xmlDoc, XmlElement xmlElement, string attribute, object val)
		{
			// Attribute and element names are lowercased before they are created.
			XmlAttribute attr = xmlDoc.CreateAttribute(attribute.ToLower());
			xmlElement.Attributes.Append(attr);
			attr.Value = val.ToString();
		}

		private void AppendSimpleXmlElement(XmlDocument xmlDoc, XmlElement xmlElement, string elementName, object val)
		{
			XmlElement newXmlElement = (XmlElement)xmlElement.AppendChild(xmlDoc.CreateElement(elementName.ToLower()));
			newXmlElement.InnerText = val.ToString();
		}

		public void ReadFromV10Format(XmlNode xmlNode, LocalDataStorage lds, GvpHandler gvpHandler)
		{
			// Expects a fresh modification. The identifier attribute and the author, comment and
			// voices children must be present, or the calls on their results throw.
			Identifier = GetXmlAttribute(xmlNode, "identifier").ToUpper();
			UseVariation = Convert.ToBoolean(GetXmlAttribute(xmlNode, "use_variation"));
			// A missing variation defaults to "0", and a missing use_variation converts to false.
			Variation = Convert.ToInt32(GetXmlAttribute(xmlNode, "variation", "0"));
			Author = GetNamedChildNode(xmlNode, "author").InnerText;
			Comment = GetNamedChildNode(xmlNode, "comment").InnerText;

			// Get the voices
			foreach (String name in gvpHandler.VoiceCollection)
			{
				Voice v = new Voice();
				v.Name = name;
				Voices.Add(v);
			}
			string lastPhrase = "";
			foreach (XmlNode voiceNode in GetNamedChildNode(xmlNode, "voices").ChildNodes)
			{
				Voice voice = Voices[GetXmlAttribute(voiceNode, "name")];
				if (voice != null)
				{
					voice.Phrase = GetXmlAttribute(voiceNode, "phrase");
					// Remembers the last non-empty phrase in document order for the fill-in below.
					if (voice.Phrase != "" && voice.Phrase != null)
						lastPhrase = voice.Phrase;
					XmlNode segmentsNode = GetNamedChildNode(voiceNode, "sound_segments");
					if (segmentsNode != null)
					{
						foreach (XmlNode segmentNode in segmentsNode.ChildNodes)
						{
							SoundSegment segment = new SoundSegment();
							segment.Identifier = GetXmlAttribute(segmentNode, "identifier");
							// A missing segment or marker attribute converts from null to 0.
							segment.Variation = Convert.ToInt32(GetXmlAttribute(segmentNode, "variation"));
							segment.StartSample = Convert.ToUInt32(GetXmlAttribute(segmentNode, "start_sample"));
							segment.EndSample = Convert.ToUInt32(GetXmlAttribute(segmentNode, "end_sample"));
							voice.SoundSegments.Add(segment);
						}
					}
					{
						XmlNode wmNode = GetNamedChildNode(voiceNode, "wave_markers");
						if (wmNode != null)
						{
							foreach (XmlNode wm in wmNode.ChildNodes)
							{
								WaveMarker mark = new WaveMarker();
								mark.Position = Convert.ToUInt32(GetXmlAttribute(wm, "position"));
								mark.Name = wm.InnerText;
								voice.WaveMarkers.Add(mark);
							}
						}
					}
				}
			}
			// Voices that got no phrase from the file take the last phrase seen. If no phrase was
			// seen, they get an empty string.
			foreach (Voice v in Voices)
				if (v.Phrase == null || v.Phrase == "")
					v.Phrase = lastPhrase;
			// Maps AC_TYPE to AC_MODEL and AC_NAME to ATC_NAME before the group lookup.
			if (IdentifierType == "AC_TYPE")
				Identifier = "AC_MODEL " + IdentifierName;
			else if (IdentifierType == "AC_NAME")
				Identifier = "ATC_NAME " + IdentifierName;
			// Throws if no custom group matches. The modification is added to lds only after this
			// check succeeds, so a failed read leaves lds.Modifications unchanged.
			Group customGroup = lds.GroupsRoot.LocateMatchingCustomGroup(Identifier);
			if (customGroup != null)
			{
				GroupReferences.Add(new GroupReference(customGroup));
			}
			else
			{
				throw new Exception("Unknown voicepack modification identifier: " + Identifier);
			}
			lds.Modifications.Add(this);
		}

		private static string GetXmlAttribute(XmlNode node, string attribute)
		{
			return GetXmlAttribute(node, attribute, null);
		}

		private static string GetXmlAttribute(XmlNode node, string attribute, string defaultValue)
		{
			XmlNode attNode = node.Attributes.GetNamedItem(attribute);
			if (attNode == null)
				return defaultValue;
			else
				return attNode.Value;
		}

		private static XmlNode GetNamedChildNode(XmlNode node, string name)
		{
			// Searches direct children only, returns the first exact name match, and returns null
			// if none matches.
			foreach (XmlNode childNode in node.ChildNodes)
				if (childNode.Name == name)
					return childNode;
			return null;
		}
		#endregion

		#region IComparable members

		public int CompareTo(Object obj)
		{
			Modification mod;
			mod = obj as Modification;
			if (mod == null)
				throw new ArgumentException("Comparing a modification to something else");
			// Orders by identifier and then by variation, with "no variation" treated as 16. For
			// example, a modification using variation 3 sorts before one with the same identifier
			// and no variation.
			int c = Identifier.CompareTo(mod.identifier);
			if (c == 0)
			{
				int v1 = Variation, v2 = mod.Variation;
				if (!UseVariation)
					v1 = 16;
				if (!mod.UseVariation)
					v2 = 16;
				c = v1.CompareTo(v2);
			}
			return c;
		}

		#endregion
	}
	#endregion

	#region Modifications class

	/// <summary>
	/// This class avoids duplicate modifications being added.
	/// </summary>
	public class Modifications: IEnumerable
	{
		//
		// Private members
		//

		private Hashtable table = new Hashtable();
		private ModificationCollectionChangedDelegate modificationCollectionChanged;
		private ValidationStateChangedDelegate validationStateChanged;
		/// <summary>
		/// Number of members whose ValidationError is currently true.
		/// </summary>
		private int validationErrorCount = 0;

		private void AddValidationError()
		{
			validationErrorCount++;
			// Fires only on the 0 to 1 transition, so listeners see the collection enter the error
			// state once.
			if (validationErrorCount == 1 && validationStateChanged != null)
				validationStateChanged(this);
		}

		private void RemoveValidationError()
		{
			validationErrorCount--;
			// Fires only when the count returns to 0.
			if (validationErrorCount == 0 && validationStateChanged != null)
				validationStateChanged(this);
		}

		//
		// Event definitions and public accessor methods to add and remove handlers
		//
		public event ModificationCollectionChangedDelegate ModificationCollectionChanged
		{
			add
			{
				modificationCollectionChanged += value;
			}
			remove
			{
				modificationCollectionChanged -= value;
			}
		}

		public bool ValidationError
		{
			get
			{
				return validationErrorCount > 0;
			}
		}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			// Enumerates in Hashtable order, which is unrelated to insertion order.
			return table.Values.GetEnumerator();
		}

		#endregion

		public void Add(Modification modification)
		{
			// Hashtable.Add throws on a duplicate GuidId before anything is counted or subscribed,
			// which keeps duplicates out.
			table.Add(modification.GuidId, modification);
			// The current error is counted before subscribing, so later flips adjust the count
			// from the right starting value.
			if (modification.ValidationError)
				AddValidationError();
			modification.ValidationStateChanged += new ValidationStateChangedDelegate(OnValidationStateChanged);
			if (modificationCollectionChanged != null)
				modificationCollectionChanged(this);
		}

		public void Add(object modification)
		{
			Add((Modification)modification);
		}

		public Modification this[GuidId guidId]
		{
			get
			{
				// Returns null for an unknown GuidId.
				return (Modification)table[guidId];
			}
		}

		public void Remove(Modification modification)
		{
			table.Remove(modification.GuidId);
			// A newly created delegate removes the earlier subscription because delegates compare
			// equal by target and method.
			modification.ValidationStateChanged -= new ValidationStateChangedDelegate(OnValidationStateChanged);
			if (modification.ValidationError)
				RemoveValidationError();
			if (modificationCollectionChanged != null)
				modificationCollectionChanged(this);
		}

		public void Clear()
		{
			// Copies the values first because Remove changes the table, which would break an
			// enumeration over it.
			ArrayList toRemove = new ArrayList(table.Values);
			foreach (Modification mod in toRemove)
			{
				Remove(mod);
			}
		}

		public int Count
		{
			get
			{
				return table.Count;
			}
		}

		#region ValidationStateChanged
		public event ValidationStateChangedDelegate ValidationStateChanged
		{
			add
			{
				validationStateChanged += value;
			}
			remove
			{
				validationStateChanged -= value;
			}
		}

		private void OnValidationStateChanged(object sender)
		{
			// Reads the sender's state after a flip. True means it just entered the error state
			// and false means it just left it.
			if (((Modification)sender).ValidationError)
				AddValidationError();
			else
				RemoveValidationError();
		}
		#endregion
	}
	#endregion
}
