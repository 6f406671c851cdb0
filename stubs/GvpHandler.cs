// Stand-in for the reader of the flight simulator's own voicepack file, a host's data format that
// this project cannot read. It holds the voice names and identifiers that its caller hands to its
// constructor, and looks identifiers up in them.
using System;
using System.Collections;

namespace EditVoicepack
{
	/// <summary>
	/// The voices and identifiers of the flight simulator's voicepack.
	/// </summary>
	public class GvpHandler
	{
		private string[] voiceCollection;
		private GvbIdentifier[] identifiers;
		private GvbIdentifierCollection identifierCollection;

		public GvpHandler(string[] voiceNames, GvbIdentifier[] identifiers)
		{
			voiceCollection = voiceNames;
			this.identifiers = identifiers;
			identifierCollection = new GvbIdentifierCollection(identifiers);
		}

		public string[] VoiceCollection
		{
			get { return voiceCollection; }
		}

		public GvbIdentifierCollection IdentifierCollection
		{
			get { return identifierCollection; }
		}

		/// <summary>
		/// The identifier whose text equals this one once spaces and hyphens are taken out of
		/// both, or null.
		/// </summary>
		public GvbIdentifier LookupIdentifierNoSpace(string identifier)
		{
			string key = NoSpace(identifier);
			foreach (GvbIdentifier gvbIdentifier in identifiers)
				if (NoSpace(gvbIdentifier.Text) == key)
					return gvbIdentifier;
			return null;
		}

		private static string NoSpace(string text)
		{
			return text.Replace(" ", "").Replace("-", "");
		}
	}

	/// <summary>
	/// An identifier of the voicepack and its number of variations.
	/// </summary>
	public class GvbIdentifier
	{
		private string text;
		private int count;

		public GvbIdentifier(string text, int count)
		{
			this.text = text;
			this.count = count;
		}

		public string Text
		{
			get { return text; }
		}

		public int Count
		{
			get { return count; }
		}
	}

	/// <summary>
	/// The identifiers of the voicepack by their exact text.
	/// </summary>
	public class GvbIdentifierCollection
	{
		private Hashtable table = new Hashtable();

		public GvbIdentifierCollection(GvbIdentifier[] identifiers)
		{
			foreach (GvbIdentifier gvbIdentifier in identifiers)
				table[gvbIdentifier.Text] = gvbIdentifier;
		}

		public GvbIdentifier this[string identifier]
		{
			get { return (GvbIdentifier)table[identifier]; }
		}
	}
}
