using System;
using System.Text.RegularExpressions;
using System.Collections;
using System.Xml.Serialization;
using System.Globalization;

namespace EditVoicepack {
	/// <summary>
	/// Abstract validator classes.
	/// </summary>
	public abstract class Validator : IComparable {
		/// <summary>
		/// This flag is static and global. Turning it on adds the admin validator to every Validate
		/// call that follows.
		/// </summary>
		private static bool runAdminClientValidators = false;
		protected static CultureInfo culture = new CultureInfo("en-US");


		/// <summary>
		/// Gets a value indicating whether this instance the 'code' for this instance.
		/// </summary>
		/// <value></value>
		public abstract string Code {
			get;
		}


		/// <summary>
		/// Gets a value indicating whether this instance the 'text' for this instance.
		/// </summary>
		/// <value></value>
		public abstract string Text {
			get;
		}


		/// <summary>
		/// Gets a value indicating whether this instance the 'description' for this instance.
		/// </summary>
		/// <value></value>
		public abstract string Description {
			get;
		}
		
		
		/// <summary>
		/// Prevents a default instance of the <see cref="Validator"/> class from being created.
		/// </summary>
		protected Validator() {
		}


		/// <summary>
		/// Determines whether this instance can be overriden.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance can override; otherwise, <c>false</c>.
		/// </value>
		public virtual bool CanOverride {
			get { return true; }
		}


		/// <summary>
		/// Gets or sets a value indicating whether [run admin client validators].
		/// </summary>
		/// <value>
		/// <c>true</c> if [run admin client validators]; otherwise, <c>false</c>.
		/// </value>
		public static bool RunAdminClientValidators {
			get { return Validator.runAdminClientValidators; }
			set { Validator.runAdminClientValidators = value; }
		}


		/// <summary>
		/// Validates the specified GVP database.
		/// </summary>
		/// <param name="gvpHandler">The GVP database handler.</param>
		/// <param name="localDataStorage">The local data storage.</param>
		/// <returns></returns>
		public static void Validate(GvpHandler gvpHandler, LocalDataStorage localDataStorage) {
			// The duplicate key is the identifier with spaces and hyphens removed, with
			// "#variation" added when a variation is used. For example, "AIRLINE Air-Foo" with
			// variation 2 gives "AIRLINEAirFoo#2".
			Hashtable numberOfOccurencies = new Hashtable(localDataStorage.Modifications.Count);
			string identifierVariation;
			object entry;
			
			// 1) Create a hashtable (numberOfOccurencies) to make a lookup table for identifiers with and without variations.
			// The hashtable is used to check for validator "DuplicateEntry".
			foreach (Modification mod in localDataStorage.Modifications)
				if (mod.IsIncluded)
					if (mod.Request == null || mod.Request.State!=States.Rejected) {
						identifierVariation = mod.Identifier.Replace(" ", "").Replace("-", "");
						if (mod.UseVariation)
							identifierVariation += "#" + mod.Variation;

						entry = numberOfOccurencies[identifierVariation];
						if (entry == null)
							numberOfOccurencies.Add(identifierVariation, 1);
						else
							numberOfOccurencies[identifierVariation] = ((int) entry) + 1;
					}

			// 2) Create another hashtable (diviatingCallsigns) for all diviating callsigns
			// This hashtable is used to create a validator with a link to the correct callsign.
			Hashtable diviatingCallsigns = new Hashtable(localDataStorage.DiviatingCallsigns.Count);
			// The key is built the same way as a Modification identifier with its separators
			// removed. Two callsigns whose airline names normalise to the same key make Add throw.
			foreach (DiviatingCallsign d in localDataStorage.DiviatingCallsigns)
				diviatingCallsigns.Add("AIRLINE"+d.Airline.Replace(" ", "").Replace("-", "").ToUpper(), d); 

			// 3) Validate all modifications
			foreach (Modification mod in localDataStorage.Modifications)
				Validator.Validate(gvpHandler, localDataStorage, numberOfOccurencies, diviatingCallsigns, mod);
		}


		/// <summary>
		/// Validates the specified GVP database.
		/// </summary>
		/// <param name="gvpHandler">The GVP database handler.</param>
		/// <param name="localDataStorage">The local data storage.</param>
		/// <param name="numberOfOccurencies">The validator 'DuplicateEntry' relevant hashtable (see above).</param>
		/// <param name="diviatingCallsigns">The validator 'DiviatingCallsign' relevant hashtable (see above).</param>
		/// <param name="m">The modification to validate</param>
		private static void Validate(GvpHandler gvpHandler, LocalDataStorage localDataStorage, Hashtable numberOfOccurencies, Hashtable diviatingCallsigns, Modification m) {
			ArrayList validators = new ArrayList();
			Validator validator;

			// Add all validators for this instance
			validator = ValidatorAlreadyInFS.Validate(gvpHandler, localDataStorage, m);
			if (validator != null)
				validators.Add(validator);
			validator = ValidatorForceVariationNotFound.Validate(gvpHandler, localDataStorage, m);
			if (validator != null)
				validators.Add(validator);
			validator = ValidatorMissingData.Validate(m);
			if (validator != null)
				validators.Add(validator);
			validator = ValidatorDuplicate.Validate(m, numberOfOccurencies);
			if (validator != null)
				validators.Add(validator);
			validator = ValidatorPhraseMatchIdentifier.Validate(m);
			if (validator != null)
				validators.Add(validator);
			validator = ValidatorPhraseCase.Validate(m);
			if (validator != null)
				validators.Add(validator);
			validator = ValidatorCommentFormat.Validate(m);
			if (validator != null)
				validators.Add(validator);
			validator = ValidatorDiviatingCallsign.Validate(m, gvpHandler, localDataStorage, diviatingCallsigns);
			if (validator != null)
				validators.Add(validator);
			validator = ValidatorAirportIdentifierFormat.Validate(m);
			if (validator != null)
				validators.Add(validator);
			validator = ValidatorMatchingWaveMarker.Validate(m);
			if (validator != null)
				validators.Add(validator);
			if (Validator.RunAdminClientValidators) {
				validator = ValidatorAdminReadyForUpdate.Validate(m);
				if (validator != null)
					validators.Add(validator);
			}

			// Sort them according to code and assign the sorted list to the instance
			validators.Sort();
			// The previous violations are replaced completely, so each run recomputes the full
			// set.
			m.ValidationViolations = (Validator[]) validators.ToArray(typeof(Validator));
		}


		/// <summary>
		/// Compares this instance of to the specified value, and returns an integer that indicates whether the value precedes, follows, or appears in the same position in the sort order as this instance.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns>
		/// A signed number indicating the relative values of this instance and the <paramref name="obj"/> parameter..Value Description Less than zero This instance precedes <paramref name="obj"/> in the sort order. Zero This instance occurs in the same position in the sort order as <paramref name="obj"/>. Greater than zero This instance follows <paramref name="obj"/> in the sort order.
		/// </returns>
		public int CompareTo(object obj) {
			Validator b = obj as Validator;
			if (b == null)
				throw new ArgumentException("Comapring a Validator to something else!");
			// The comparison ignores case. Two validators with equal Text and Description compare
			// as 0, and their order after sorting is not fixed.
			int result = this.Text.ToLower().CompareTo(b.Text.ToLower());
			if (result == 0)
				result = this.Description.ToLower().CompareTo(b.Description.ToLower());
			return result;
		}


		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString() {
			return this.Text;
		}
	}

	
	/// <summary>
	/// This class represents the validator for modifications that are rejected.
	/// </summary>
	public class ValidatorAdminReadyForUpdate : Validator {
		private string description;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ValidatorAdminReadyForUpdate"/> class.
		/// </summary>
		/// <param name="description">The description.</param>
		public ValidatorAdminReadyForUpdate(string description) {
			this.description = description;
		}


		/// <summary>
		/// Determines whether this instance can be overriden.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance can override; otherwise, <c>false</c>.
		/// </value>
		public override bool CanOverride {
			// This validator cannot be overridden, unlike the default.
			get { return false; }
		}

		
		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "AdminNotReadyUpload"; }
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get { return this.description; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get { return "Unable to upload to server in current state."; }
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="m">The modification to validate.</param>
		/// <returns></returns>
		public static Validator Validate(Modification m) {
			// Pending is reported before anything else. An approved modification is flagged only
			// if one of its groups has an IdentifierPrefix.
			if (m.Request != null && m.Request.State == States.Pending)
				return new ValidatorAdminReadyForUpdate("This modification has not been approved or rejected.");
			else if (m.Request != null && m.Request.State == States.Approved)
				foreach (GroupReference v in m.GroupReferences)
					if (v.Group.IdentifierPrefix != null)
						return new ValidatorAdminReadyForUpdate("This modification is present in the custom section.");
			return null;
		}
	}


	/// <summary>
	/// This class represents the validator for modifications with airport identifiers not in the correct format.
	/// </summary>
	public class ValidatorAirportIdentifierFormat : Validator {
		/// <summary>
		/// The identifier must be 3 or 4 upper-case letters or digits, for example "EGLL" or "K12".
		/// Lower-case letters fail the check.
		/// </summary>
		private static Regex regex = new Regex(@"^[A-Z0-9]{3,4}$");
		
		
		/// <summary>
		/// Prevents a default instance of the <see cref="ValidatorAirportIdentifierFormat"/> class from being created.
		/// </summary>
		private ValidatorAirportIdentifierFormat() {}


		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "IdentifierAirportNotMatching"; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get { return "The identifer is not written correctly for an airport."; }
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get { return "The identifier should match the airport code in Flight Simulator. Flight Simulator is mostly using the 4 letter ICAO code, but some smaller airfieds have a code with three letters and digits."; }
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="m">The modification to validate.</param>
		/// <returns></returns>
		public static Validator Validate(Modification m) {
			if (m.IdentifierType == "AIRPORT" && !regex.IsMatch(m.IdentifierName))
				return new ValidatorAirportIdentifierFormat();
			return null;
		}
	}


	/// <summary>
	/// This class represents the validator for Flight Simulator entries that already exist in FS.
	/// </summary>
	internal class ValidatorAlreadyInFS : Validator {
		private string originalIdentifier;
		private string newIdentifier;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidatorAlreadyInFS"/> class.
		/// </summary>
		/// <param name="originalIdentifier">The original identifier.</param>
		private ValidatorAlreadyInFS(string originalIdentifier, string newIdentifier) {
			this.originalIdentifier = originalIdentifier;
			this.newIdentifier = newIdentifier;
		}


		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "IdentifierInFS"; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get { return "Already included in Flight Simulator."; }
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get {
				// The names differ when Flight Simulator stores the entry under another spacing or
				// alias. In that case the user is pointed at the existing name.
				if (this.originalIdentifier != this.newIdentifier)
					return String.Format("This entry is already present in Flight Simulator as \"{0}\". You should adjust your aircrafts to use Flight Simulators entry, instead of adding this modification.", this.originalIdentifier);
				else
					return String.Format("This entry is already present in Flight Simulator, so there is no need to add it. If you to use this modification instead of Flight Simulators entry, you should enable \"Force Validation\".");
			}
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="gvpHandler"></param>
		/// <param name="m">The modification to validate.</param>
		/// <returns></returns>
		public static Validator Validate(GvpHandler gvpHandler, LocalDataStorage localDataStorage, Modification m) {
			if (m.Request != null && m.Request.State == States.Rejected) return null;

			// Ignore identifiers with a variation
			if (m.UseVariation) return null;
			
			GvbIdentifier gvbIdentifier = gvpHandler.LookupIdentifierNoSpace(m.Identifier);
			if (gvbIdentifier != null) {
				string originalIdentifer = gvbIdentifier.Text;

				// Remove (resolve aliases!) identifier type
				int pos = originalIdentifer.IndexOf(' ');
				// Everything up to and including the first space is removed. For example, "AIRLINE
				// Foo Air" becomes "Foo Air".
				if (pos >= 0)
					originalIdentifer = originalIdentifer.Substring(pos+1);

				return new ValidatorAlreadyInFS(originalIdentifer, m.IdentifierName);
			}
			
			return null;
		}
	}


	/// <summary>
	/// This class represents the validator that a comment must be in a given format
	/// </summary>
	public class ValidatorCommentFormat : Validator {
		/// <summary>
		/// The comment must have non-blank text, then one whitespace character, then a
		/// parenthesised part that starts and ends with a word character, for example "Foo Field
		/// (Norway)". A trailing space makes the match fail.
		/// </summary>
		private static Regex regex = new Regex(@"^\S(.*\S)?\s\(\w+(.+\w)?\)$");
		private string identifierType;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidatorCommentFormat"/> class.
		/// </summary>
		/// <param name="identifierType">Type of the identifier.</param>
		private ValidatorCommentFormat(string identifierType) {
			this.identifierType = identifierType;
		}


		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "CommentFormat"; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get { return "The comment is not in the recommended format for upload."; }
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get {
				if (this.identifierType == "AGENT_NAME")
					return "Modifications uploaded to the server should use the comment format \"AgentName (Country)\" - optionally additional information can be put between the agent name and the country.";
				else if (this.identifierType == "AIRPORT")
					return "Modifications uploaded to the server should use the comment format \"AirportName (Country)\" - optionally additional information can be put between the airport name and the country.";
				else if (this.identifierType == "AIRLINE")
					return "Modifications uploaded to the server should use the comment format \"AirlineName (Country)\" - optionally additional information can be put between the airline name and the country.";
				else if (this.identifierType == "AC_MODEL")
					return "The comment filed should not be empty if this modification is uploaded to the server.";
				else if (this.identifierType == "ATC_NAME")
					return "The comment filed should not be empty if this modification is uploaded to the server.";
				else
					return "null";
			}
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="m">The modification to validate.</param>
		/// <returns></returns>
		public static Validator Validate(Modification m) {
			if (m.Request != null && m.Request.State == States.Rejected) return null;
			
			// AC_MODEL and ATC_NAME only need a comment that is not blank. SPECIAL is exempt.
			// Every other type must match the pattern.
			if (m.IdentifierType == "AC_MODEL" || m.IdentifierType == "ATC_NAME") {
				if (m.Comment.Trim() == "")
					return new ValidatorCommentFormat(m.IdentifierType);
			}
			else if (m.IdentifierType == "SPECIAL") {
				return null;
			}
			else if (!regex.IsMatch(m.Comment))
				return new ValidatorCommentFormat(m.IdentifierType);
			return null;
		}
	}


	/// <summary>
	/// This class represents the validator that a given callsign diviates from the name of the airline
	/// </summary>
	public class ValidatorDiviatingCallsign : Validator {
		private string airline;
		private string callsign;
		private enum Availability { NotAvailable, FlightSimulator, EditVoicepack }
		private Availability availability;

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidatorDiviatingCallsign"/> class.
		/// </summary>
		/// <param name="airline">The airline.</param>
		/// <param name="callsign">The callsign.</param>
		/// <param name="availability">The availability of the correct callsign.</param>
		private ValidatorDiviatingCallsign(string airline, string callsign, Availability availability) {
			this.airline = airline;
			this.callsign = callsign;
			this.availability = availability;
		}


		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "DiviatingCallsign"; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get { return String.Format("The correct callsign is '{0}'.", this.callsign); }
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get {
				string c = "";
				switch (availability) {
					case Availability.EditVoicepack:
						c = "The correct callsign is already available in EditVoicepack.";
						break;
					case Availability.FlightSimulator:
						c = "The correct callsign is already available in Flight Simulator.";
						break;
					case Availability.NotAvailable:
						c = "The correct callsign is not currently available, but can be created with EditVoicepack.";
						break;
				}
				return String.Format("A number of airlines use a callsign that diviated from the name of the airline. {0}", c);
			}
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="m">The modification to validate.</param>
		/// <param name="gvpHandler">The GVP Handler.</param>
		/// <param name="localDataStorage">The local data storage.</param>
		/// <param name="diviatingCallsigns">The diviating callsigns.</param>
		/// <returns></returns>
		public static Validator Validate(Modification m, GvpHandler gvpHandler, LocalDataStorage localDataStorage, Hashtable diviatingCallsigns) {
			if (m.Request != null && m.Request.State == States.Rejected) return null;
			
			string identifierAirlineNoSpace = m.Identifier.Replace(" ", "").Replace("-", "");
			// The lookup depends on the identifier's case matching the upper-case keys built in
			// Validate. An identifier that is not upper case will not match.
			DiviatingCallsign d = (DiviatingCallsign) diviatingCallsigns[identifierAirlineNoSpace];
			if (d != null) {
				// Analyse the availability
				Availability a = Availability.NotAvailable;
				string correctIdentifier = "AIRLINE "+d.Callsign.ToUpper(Validator.culture);
				if (gvpHandler.LookupIdentifierNoSpace(correctIdentifier) != null)
					a = Availability.FlightSimulator;
				else
					foreach (Modification o in localDataStorage.Modifications)
						if (o.Identifier == correctIdentifier) {
							a = Availability.EditVoicepack;
							break;
						}
				
				return new ValidatorDiviatingCallsign(d.Airline, d.Callsign, a);
			}
			return null;
		}
	}


	/// <summary>
	/// This class represents the validator for modifications that are duplicates.
	/// </summary>
	public class ValidatorDuplicate : Validator {
		/// <summary>
		/// Prevents a default instance of the <see cref="ValidatorDuplicate"/> class from being created.
		/// </summary>
		private ValidatorDuplicate() {}


		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "Duplicate"; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get { return "Duplicate entry."; }
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get { return "There is another modification with an identical identifier, or an identifier where the only difference is spaces."; }
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="m">The modification to validate.</param>
		/// <param name="existingEntries">A hashtable of all existing entries.</param>
		/// <returns></returns>
		public static Validator Validate(Modification m, Hashtable existingEntries) {
			if (m.Request != null && m.Request.State == States.Rejected) return null;
				
			if (m.IsIncluded) {
				string idNoSpace = m.Identifier.Replace(" ", "").Replace("-", "");
				if (m.UseVariation)
					idNoSpace += "#" + m.Variation;
				// Excluded modifications are skipped before this lookup, so the key is always
				// present here. A count of 1 means the entry only found itself.
				if ((int) existingEntries[idNoSpace] > 1)
					return new ValidatorDuplicate();
			}
			return null;
		}
	}


	/// <summary>
	/// This class represents the error message that forced variations are not in the correct range.
	/// </summary>
	internal class ValidatorForceVariationNotFound : Validator {
		private bool identifierFound;
		private int maxVariation;


		/// <summary>
		/// Initializes a new instance of the <see cref="ValidatorForceVariationNotFound"/> class.
		/// </summary>
		/// <param name="identifierFound">If set to <c>true</c> the identifier was found.</param>
		/// <param name="maxVariation">The max variation (base 0).</param>
		private ValidatorForceVariationNotFound(bool identifierFound, int maxVariation) {
			this.identifierFound = identifierFound;
			this.maxVariation = maxVariation;
		}


		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "OverrideIdentifierNotInFS"; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get { return "Forcing override of non-existing variation."; }
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get  {
				if (!this.identifierFound)
					return "Flight Simulator does not include any entry with the specified identifier.";
				else if (this.maxVariation == 0)
					return "Flight Simulator does not have any variations available for the specified identifier. You should set the forced variation to zero.";
				else
					return String.Format("Flight Simulator only contains variations 0 to {0} (both inclusive). You should set the forced variation in this range.", this.maxVariation); 
			}
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="gvpHandler"></param>
		/// <param name="m">The modification to validate.</param>
		/// <returns></returns>
		public static Validator Validate(GvpHandler gvpHandler, LocalDataStorage localDataStorage, Modification m) {
			if (m.Request != null && m.Request.State == States.Rejected) return null;
				
			Validator validator = null;

			if (!m.UseVariation)
				return null;

			GvbIdentifier gvbIdentifier = gvpHandler.IdentifierCollection[m.Identifier]; // This lookup will default to variation 0
			if (gvbIdentifier == null)
				validator = new ValidatorForceVariationNotFound(false, 0);
			else
				if (gvbIdentifier.Count <= m.Variation)
					validator = new ValidatorForceVariationNotFound(true, gvbIdentifier.Count-1);
				
			return validator;
		}
	}


	/// <summary>
	/// This class represents the validator for modifications with an incorrectly named wave marker.
	/// </summary>
	public class ValidatorMatchingWaveMarker : Validator {
		private string text;
		private string description;
		private string voiceName;

		
		/// <summary>
		/// Initializes a new instance of the <see cref="ValidatorMatchingWaveMarker"/> class.
		/// </summary>
		/// <param name="text">validator text.</param>
		/// <param name="description">validator description.</param>
		public ValidatorMatchingWaveMarker(string voiceName, string text, string description) {
			this.text = text;
			this.description = description;
			this.voiceName = voiceName;
		}


		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "WaveMarkerNotMatching"; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get {
				return this.voiceName + ": " + this.text;
			}
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get  {
				return this.description;
			}
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="m">The modification to validate.</param>
		/// <returns></returns>
		public static Validator Validate(Modification m) {
			if (m.Request != null && m.Request.State == States.Rejected) return null;
				
			Validator validator = null;
			// Marker matching applies only to SPECIAL identifiers.
			if (m.IdentifierType != "SPECIAL")
				return validator;

			ArrayList keywordList = new ArrayList();
			foreach (Voice v in m.Voices) {
				keywordList.Clear();
				// The outer loop stops once a validator is set, so only the first problem across
				// all voices is reported.
				for (int i=0; i<v.Phrase.Length && validator==null; i++) {

					// Find next keyword
					if (v.Phrase[i] == '<') {
						for (int j=i+1; j<v.Phrase.Length; j++) {
							if (v.Phrase[j] == '>') {
								string keyword = v.Phrase.Substring(i+1, j-(i+1));
								keywordList.Add(keyword);
		
								// Validate keyword with relevant wavemarkers
								bool ok = false;
								foreach (WaveMarker w in v.WaveMarkers)
									if (w.Name == keyword)
										{ ok = true; break; }
								// When a keyword matches, only the inner search ends. The scan
								// then carries on from the next character after '<'.
								if (ok) break;
								validator = new ValidatorMatchingWaveMarker(v.Name, "No wave file marker match '"+keyword+"'", "Each keyword in the phrase must have a matching marker in the wave file.");
								break;
							}
						}
					}
				}

				// Validate all markers
				for (int j=0; j<v.WaveMarkers.Count && validator==null; j++) {
					WaveMarker w = v.WaveMarkers[j];
					// Markers are compared by position with the keywords in order.
					if (v.Phrase.IndexOf("<"+w.Name+">") < 0)
						validator = new ValidatorMatchingWaveMarker(v.Name, "The phrase does not contain the keyword <"+w.Name+">", "Each wave file marker must have a matching keyword in the phrase.");
					else if (j >= keywordList.Count)
						validator = new ValidatorMatchingWaveMarker(v.Name, "The marker at position "+(j+1)+" is named '"+w.Name+"' while the phrase has no keyword at this position", "Each wave file marker must have a matching keyword in the phrase.");
					else if (w.Name != (string) keywordList[j])
						validator = new ValidatorMatchingWaveMarker(v.Name, "The marker at position "+(j+1)+" is named '"+w.Name+"' while the phrase contains the keyword '"+((string) keywordList[j])+"' at this position", "The keywords in the phrase must be listed in the same order as the markers in the wave file.");
				}
			}

			return validator;
		}
	}


	/// <summary>
	/// This class represents the validator for modifications with missing data.
	/// </summary>
	public class ValidatorMissingData : Validator {
		private bool identifier;
		private bool phrase;
		private bool soundSegment;
		

		/// <summary>
		/// Initializes a new instance of the <see cref="ValidatorMissingData"/> class.
		/// </summary>
		/// <param name="identifier">if set to <c>true</c> identifier is missing.</param>
		/// <param name="phrase">if set to <c>true</c> phrase is missing.</param>
		/// <param name="soundsegment">if set to <c>true</c> soundsegment is missing.</param>
		public ValidatorMissingData(bool identifier, bool phrase, bool soundSegment) {
			this.identifier = identifier;
			this.phrase = phrase;
			this.soundSegment = soundSegment;
		}


		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "MissingData"; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get {
				if (this.identifier && this.phrase && this.soundSegment)
					return "Missing identifier, phrase, and sound.";
				else if (this.identifier && this.phrase)
					return "Missing identifier and phrase.";
				else if (this.identifier && this.soundSegment)
					return "Missing identifier and sound.";
				else if (this.identifier)
					return "Missing identifier.";
				else if (this.phrase && this.soundSegment)
					return "Missing phrase and sound.";
				else if (this.phrase)
					return "Missing phrase.";
				else if (this.soundSegment)
					return "Missing sound.";
				else
					return "Missing data.";
			}
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get  {
				string output = "";
				if (this.identifier)
					output = "The identifier has not been specified. ";
				if (this.phrase && this.soundSegment)
					output += "One or more voices do not have any sound or phrase specified.";
				else if (this.phrase)
					output += "One or more voices do not have a phrase specified.";
				else if (this.soundSegment)
					output += "One or more voices do not have any sound specified.";
				return output;
			}
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="m">The modification to validate.</param>
		/// <returns></returns>
		public static Validator Validate(Modification m) {

			if (m.Request != null && m.Request.State == States.Rejected) return null;
			
			// Perform the actual validation
			bool missingIdentifier = false;
			// "[NEW]" counts as a missing identifier, in the same way as an empty one.
			if (m.IdentifierName == "" || m.IdentifierName == "[NEW]")
				missingIdentifier = true;

			bool missingSound = false;
			bool missingPhrase = false;
			// One voice with no phrase or no segments is enough to flag the whole modification.
			foreach (Voice v in m.Voices) {
				if (v.Phrase == "")
					missingPhrase = true;
				if (v.SoundSegments.Count == 0)
					missingSound = true;
			}

			Validator validator = null;
			if (missingIdentifier || missingPhrase || missingSound)
				validator = new ValidatorMissingData(missingIdentifier, missingPhrase, missingSound);

			return validator;
		}
	}


	/// <summary>
	/// This class represents the validator for modifications with phrases written in the wrong case.
	/// </summary>
	public class ValidatorPhraseCase : Validator {
		private static Regex ignoreWordsRegex = new Regex(@"\d");
		
		
		/// <summary>
		/// Prevents a default instance of the <see cref="ValidatorPhraseCase"/> class from being created.
		/// </summary>
		private ValidatorPhraseCase() {}


		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "PhraseCase"; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get { return "One or more phrases is not written with \"Title Case\"."; }
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get { return "Unless the phrase is an abriviation or agronym, it should be written in title case (first character of each word upper case, remaining characters lower case)."; }
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="m">The modification to validate.</param>
		/// <returns></returns>
		public static Validator Validate(Modification m) {
			if (m.Request != null && m.Request.State == States.Rejected) return null;
				
			if (m.IdentifierType == "SPECIAL")
				return null;
			
			string lastPhrase = "";
			bool phraseViolation = false;
			foreach (Voice v in m.Voices) {
				// A voice with the same phrase as the voice just before it is not checked again.
				if (v.Phrase != lastPhrase) {
					bool isFirstLetterInWord = true;
					for (int i=0; i<v.Phrase.Length; i++) {
						char c = v.Phrase[i];
						if (isFirstLetterInWord && 'a'<=c && c<='z') // First letter in a word should be upper
							phraseViolation = true;
						else if (!isFirstLetterInWord && 'A'<=c && c<='Z') // Not first letter in a word should be lower
							phraseViolation = true;
						if (phraseViolation) {
							// The word that contains the violation is isolated on spaces only. Any
							// word with a digit in it, such as "A320", is excused.
							int wordStart = v.Phrase.LastIndexOf(" ", i)+1;
							int wordEnd = v.Phrase.IndexOf(" ", wordStart);
							if (wordEnd == -1)
								wordEnd = v.Phrase.Length;
							string word = v.Phrase.Substring(wordStart, wordEnd-wordStart);
							if (ignoreWordsRegex.IsMatch(word))
								phraseViolation = false;
							else
								return new ValidatorPhraseCase();
						}
						// A hyphen also starts a new word, so "Air-France" is valid while
						// "Air-france" is not.
						if (c == ' ' || c == '-')
							isFirstLetterInWord = true;
						else
							isFirstLetterInWord = false;
					}
					lastPhrase = v.Phrase;
				}
			}

			return null;
		}
	}


	/// <summary>
	/// This class represents the validator for modifications with phrases that doesn't match the identifier.
	/// </summary>
	public class ValidatorPhraseMatchIdentifier : Validator {
		
		/// <summary>
		/// Prevents a default instance of the <see cref="ValidatorPhraseMatchIdentifier"/> class from being created.
		/// </summary>
		private ValidatorPhraseMatchIdentifier() {}


		/// <summary>
		/// Gets the validator 'code'
		/// </summary>
		/// <value>The code.</value>
		public override string Code {
			get { return "PhraseMatchId"; }
		}


		/// <summary>
		/// Gets the validator text.
		/// </summary>
		public override string Text {
			get { return "The phrase for one or more voices does not match the identifier."; }
		}


		/// <summary>
		/// Gets the validator description.
		/// </summary>
		public override string Description {
			get { return "According to the standards in Flight Simulator, the phrase should match the identifier for callsigns, airport names, and agent names."; }
		}


		/// <summary>
		/// Validates the specified modification.
		/// </summary>
		/// <param name="m">The modification to validate.</param>
		/// <returns></returns>
		public static Validator Validate(Modification m) {
			if (m.Request != null && m.Request.State == States.Rejected) return null;
				
			if (m.IdentifierType == "AIRLINE" || m.IdentifierType == "AGENT_NAME") {
				foreach (Voice v in m.Voices)
					if (v.Phrase.ToUpper(Validator.culture) != m.IdentifierName)
						return new ValidatorPhraseMatchIdentifier();
			}
			return null;
		}
	}

}
