using System.Xml.Serialization;

namespace EditVoicepack{
	/// <summary>
	/// This class encapsulates a voice in an EditVoicepack file.
	/// </summary>
	/// <remarks>
	/// The xml file <see cref="Modification"/> is derived from this class.
	/// </remarks>
	[XmlType(Namespace="html://flightsim-voices.example/FlightSimulator/EditVoicepack", TypeName="voice")]
	public class Voice {
		private string name = "";
		private string phrase = "";
		private SoundSegments soundSegments = new SoundSegments();
		private WaveMarkerCollection waveMarkers = new WaveMarkerCollection();

		/// <summary>
		/// Initializes a new instance of the <see cref="Voice"/> class.
		/// </summary>
		public Voice() {
		}


		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[XmlAttribute("name")]
		public string Name {
			get { return this.name; }
			set { this.name = value; }
		}


		/// <summary>
		/// Gets or sets the phrase.
		/// </summary>
		/// <value>The phrase.</value>
		[XmlAttribute("phrase")]
		public string Phrase {
			get { return this.phrase; }
			set { this.phrase = value; }
		}


		/// <summary>
		/// Gets or sets the sound segments.
		/// </summary>
		/// <value>The sound segments.</value>
		[XmlArray("sound_segments"), XmlArrayItem("sound_segment", typeof(SoundSegment))]
		public SoundSegments SoundSegments {
			get { return this.soundSegments; }
			set { this.soundSegments = value; }
		}


		/// <summary>
		/// Clones this instance.
		/// </summary>
		/// <returns></returns>
		public Voice Clone() {
			Voice clone = new Voice();
			clone.Name = this.Name;
			clone.Phrase = this.Phrase;
			// The segments and markers are copied deeply, so the clone shares no lists with the
			// original.
			clone.SoundSegments = this.SoundSegments.Clone();
			foreach (WaveMarker m in this.WaveMarkers)
				clone.WaveMarkers.Add(m.Clone());
			return clone;
		}

		/// <summary>
		/// Gets the wave markers.
		/// </summary>
		/// <value>The wave markers.</value>
		[XmlArray("markers"), XmlArrayItem("marker", typeof(WaveMarker))]
		public WaveMarkerCollection WaveMarkers {
			// There is no setter, so the serializer fills this collection in place rather than
			// replacing it.
			get { return this.waveMarkers; }
		}
	}


}
