using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;

namespace EditVoicepack {
	
	/// <summary>
	/// Represents a list of states.
	/// </summary>
	/// <remarks>
	/// The xml file <see cref="UpdateRequestFeedback"/> is derived from this class.
	/// </remarks>
	[XmlRoot("updaterequestfeedback", Namespace="http://flightsim-voices.example/FlightSimulator/EditVoicepack/UpdateRequestFeedback")]
	public class ReviewUpdateRequestFeedbacks {
		/// <summary>
		/// The first Deserialize that reads the file, or finds none, stores its result here, so later
		/// calls ignore their directory argument and return this same instance.
		/// </summary>
		static private ReviewUpdateRequestFeedbacks singleton;
		[XmlElement(Type=typeof(ReviewUpdateRequestFeedback))]
		public ArrayList list;
		
		/// <summary>
		/// Gets the filename
		/// </summary>
		/// <value>The filename.</value>
		static public string Filename {
			// This value already begins with a backslash, and the callers prepend another one, so
			// the built path contains a doubled separator.
			get { return @"\UpdateRequestFeedback.xml"; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ReviewUpdateRequestFeedbacks"/> class.
		/// </summary>
		public ReviewUpdateRequestFeedbacks() {
			this.list = new ArrayList();
		}

		/// <summary>
		/// Deserializes the specified directory.
		/// </summary>
		/// <param name="directory">The directory.</param>
		/// <returns></returns>
		static public ReviewUpdateRequestFeedbacks Deserialize(string directory) {
			// The file is read only once per process. Changes made to it on disk after that are
			// not seen.
			if (ReviewUpdateRequestFeedbacks.singleton == null) {
				TextReader reader = null;
				try {
					XmlSerializer serializer = new XmlSerializer(typeof(ReviewUpdateRequestFeedbacks));
					reader = new StreamReader(directory + @"\" + ReviewUpdateRequestFeedbacks.Filename);
					// An unreadable file or a schema mismatch throws to the caller, so that a later
					// save does not overwrite the stored reviews.
					ReviewUpdateRequestFeedbacks.singleton = (ReviewUpdateRequestFeedbacks) serializer.Deserialize(reader);
				}
				catch (FileNotFoundException) {
					// If there is no file yet, we just continue with a new empty instance
					ReviewUpdateRequestFeedbacks.singleton = new ReviewUpdateRequestFeedbacks();
				}
				finally {
					if (reader != null)
						reader.Close();
				}
			}
			return ReviewUpdateRequestFeedbacks.singleton;
		}
		
		/// <summary>
		/// Serializes the specified directory.
		/// </summary>
		/// <param name="directory">The directory.</param>
		public void Serialize(string directory) {
			XmlSerializer serializer = new XmlSerializer(typeof(ReviewUpdateRequestFeedbacks));
			// StreamWriter overwrites any existing file, so the whole list is written out again on
			// each save.
			TextWriter writer = new StreamWriter(directory + @"\" + ReviewUpdateRequestFeedbacks.Filename);
			serializer.Serialize(writer, this);
			writer.Close();
		}

		/// <summary>
		/// Adds the specified state.
		/// </summary>
		/// <param name="state">The state.</param>
		public void Add(States state, string identifier, string guididtext, string comment) {
			ReviewUpdateRequestFeedback review = new ReviewUpdateRequestFeedback();
			review.state = state;
			review.identifier = identifier;
			review.comment = comment;
			review.reviewer = "Erik Sandvold";
			review.guididtext = guididtext;
			// No duplicate check is made here. Callers that want one entry per identifier must
			// call Contains first.
			this.list.Add(review);
		}

		/// <summary>
		/// Indicates a given identifier is present
		/// </summary>
		/// <param name="identifier"></param>
		/// <returns></returns>
		public bool Contains(string identifier) {
			// The search is linear and compares the identifier with ordinal, case-sensitive string
			// equality.
			foreach(ReviewUpdateRequestFeedback feedback in this.list)
				if (feedback.identifier == identifier)
					return true;
			return false;
		}
	}

	
	/// <summary>
	/// Encapsulate a review
	/// </summary>
	/// <remarks>
	/// The xml file <see cref="UpdateRequestFeedback"/> is derived from this class.
	/// </remarks>
	[XmlType(Namespace="html://flightsim-voices.example/FlightSimulator/EditVoicepack/UpdateRequestFeedback", TypeName="reviewresult")]
	public class ReviewUpdateRequestFeedback {
		/// <summary>
		/// Result of the review
		/// </summary>
		/// <remarks>
		/// The state is auto updated to use case sensitive text, therefore the item is public and not a property
		/// </remarks>
		public States state;
		public string guididtext;
		public string identifier;
		public string comment;
		public string reviewer;
		

		/// <summary>
		/// Initializes a new instance of the <see cref="ReviewUpdateRequestFeedback"/> class.
		/// </summary>
		public ReviewUpdateRequestFeedback() {}
	}
}
