using System;
using System.Xml.Serialization;
using System.Collections;

namespace EditVoicepack {
	/// <summary>
	/// This class encapsulates a sound segment in an EditVoicepack file.
	/// </summary>
	/// <remarks>
	/// The xml file <see cref="Modification"/> is derived from this class.
	/// </remarks>
	[XmlType(Namespace="html://flightsim-voices.example/FlightSimulator/EditVoicepack", TypeName="sound_segment")]
	public class SoundSegment {
		
		/// <summary>
		/// Initializes a new instance of the <see cref="SoundSegment"/> class.
		/// </summary>
		public SoundSegment() {
		}

		private string identifier = "";
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		[XmlAttribute("identifier")]
		public string Identifier {
			get { return this.identifier; }
			set { this.identifier = value; }
		}


		private uint startSample = 0;
		/// <summary>
		/// Gets or sets the start sample.
		/// </summary>
		/// <value>The start sample.</value>
		[XmlAttribute("start_sample")]
		public uint StartSample {
			get { return this.startSample; }
			set { this.startSample = value; }
		}


		private uint endSample = 0;
		/// <summary>
		/// Gets or sets the end sample.
		/// </summary>
		/// <value>The end sample.</value>
		[XmlAttribute("end_sample")]
		public uint EndSample {
			get { return this.endSample; }
			set { this.endSample = value; }
		}


		private int variation = 0;
		/// <summary>
		/// Gets or sets the variation.
		/// </summary>
		/// <value>The variation.</value>
		[XmlAttribute("variation")]
		public int Variation {
			get { return this.variation; }
			set {
				// The accepted range is 0 to 15 inclusive. The XML serializer goes through this
				// setter, so an out-of-range attribute value in a file makes loading fail.
				if (value<0 || value>15)
					throw new ArgumentOutOfRangeException("The variation must be between 0 and 15 (both inclusive)");
				this.variation = value;
			}
		}

		/// <summary>
		/// Clone this instance.
		/// </summary>
		/// <returns></returns>
		public SoundSegment Clone() {
			SoundSegment clone = new SoundSegment();
			clone.Identifier = this.identifier;
			clone.EndSample = this.endSample;
			clone.StartSample = this.startSample;
			// The value is copied through the property, so the setter's range check runs again on
			// the clone.
			clone.Variation = this.variation;
			return clone;
		}
	}

	/// <summary>
	/// This class is a singleton encapsulating a list of sound segments.
	/// </summary>
	public class SoundSegments : IEnumerable {
		/// <summary>
		/// The list
		/// </summary>
		private ArrayList list = new ArrayList();

		/// <summary>
		/// Initializes a new instance of the <see cref="SoundSegments"/> class.
		/// </summary>
		public SoundSegments() {
		}

		/// <summary>
		/// Add a new sound segment
		/// </summary>
		/// <param name="soundSegment">The sound segment to add.</param>
		public void Add(SoundSegment soundSegment) {
			this.list.Add(soundSegment);
		}

		/// <summary>
		/// Add a new sound segment
		/// </summary>
		/// <param name="soundSegment">The sound segment to add.</param>
		public void Add(object soundSegment) {
			// This non-typed overload is used by the XML serializer when it adds items. An element
			// of the wrong type throws InvalidCastException here.
			this.Add((SoundSegment) soundSegment);
		}

		/// <summary>
		/// Gets the <see cref="SoundSegment"/> at the specified index.
		/// </summary>
		public SoundSegment this[int index] {
			get { return (SoundSegment) list[index]; }
		}

		/// <summary>
		/// Gets an enumerator of the collection.
		/// </summary>
		/// <returns>An enumerator that iterates through the collection.</returns>
		public IEnumerator GetEnumerator() {
			return this.list.GetEnumerator();
		}

		/// <summary>
		/// Gets the number of segments in the list.
		/// </summary>
		public int Count {
			get { return this.list.Count; }
		}

		/// <summary>
		/// Swap two entries in the list
		/// </summary>
		/// <param name="firstIndex">The first index of the two entries to swap.</param>
		public void Swap(int firstIndex) {
			// This swaps the entry at firstIndex with the one after it. firstIndex must be less
			// than Count-1, or the call throws.
			object firstObject = this.list[firstIndex];
			this.list[firstIndex] = this.list[firstIndex+1];
			this.list[firstIndex+1] = firstObject;
		}

		/// <summary>
		/// Removes a given segment from the list.
		/// </summary>
		/// <param name="segment">The segment to remove.</param>
		public void Remove(SoundSegment segment) {
			this.list.Remove(segment);
		}

		/// <summary>
		/// Removes a given segment from the list.
		/// </summary>
		/// <param name="index">The index of the segment to remove.</param>
		public void RemoveAt(int index) {
			this.list.RemoveAt(index);
		}

		/// <summary>
		/// Clears the sound segments.
		/// </summary>
		public void Clear() {
			this.list.Clear();
		}

		/// <summary>
		/// Clone this instance.
		/// </summary>
		/// <returns></returns>
		public SoundSegments Clone() {
			SoundSegments clone = new SoundSegments();
			foreach(SoundSegment s in this)
				clone.Add(s.Clone());
			return clone;
		}
	}

}
