using System;
using System.Text.RegularExpressions;
using System.Collections;

namespace EditVoicepack
{
	/// <summary>
	/// Works as a container for all the voices in a voicepack - but it also
	/// sorts the voices by name e.g. Voice10 is placed in index 10
	/// </summary>
	public class Voices : IEnumerable
	{
		private Voice[] voices;

        /// <summary>
        /// Initializes an empty voices distribution
        /// </summary>
		public Voices()
		{
			// Every slot is filled with an empty Voice, so enumeration never yields null.
			voices = new Voice[LocalDataStorage.NumberOfVoices];
			for(int i=0; i<LocalDataStorage.NumberOfVoices; ++i)
			{
				voices[i] = new Voice();
			}
		}

		/// <summary>
		/// Adds a voice to the collection
		/// </summary>
		/// <param name="voice">The voice to add to the collection</param>
		public void Add(Voice voice)
		{
			// find the voice number by the name of the voice
			Match m = Regex.Match(voice.Name, @"(\D|^)(\d+)(\D|$)");
			// Stays -1 when the name has no digits, and the range check below then drops the voice
			// silently.
			int desiredIndex = -1;
			if(m.Success == true)
				desiredIndex = Convert.ToInt32(m.Result("$2"));

			// A voice whose number is at or past the slot count is ignored, and a later voice with
			// the same number overwrites an earlier one.
			if(desiredIndex < voices.Length && desiredIndex >= 0)
				voices[desiredIndex] = voice;
		}
		/// <summary>
		/// Adds the voice to the collection
		/// </summary>
		/// <param name="voice">The voice added</param>
		public void Add(object voice)
		{
			this.Add((Voice)voice);
		}

		/// <summary>
		/// Returns an enumerator to enable foreach type functionality
		/// </summary>
		/// <returns>An enumerator</returns>
		public IEnumerator GetEnumerator()
		{
			return voices.GetEnumerator();
		}

		/// <summary>
		/// Used to return a voice by its name
		/// </summary>
		public Voice this[string voiceName]
		{
			get
			{
				// Unlike Add, there is no range check: a name without digits makes Result throw,
				// and a number past the slot count makes the indexer throw.
				int index = Convert.ToInt32(Regex.Match(voiceName, @"(\D|^)(\d+)(\D|$)").Result("$2"));
				return voices[index];
			}
		}

		/// <summary>
		/// Returns the number of voice slots in the collection
		/// </summary>
		public int Count
		{
			get
			{
				return voices.Length;
			}
		}

		/// <summary>
		/// Clones all the voices into a new instance
		/// of this class
		/// </summary>
		/// <returns>A new class containing the clones of all the voices
		/// this class contains</returns>
		public Voices Clone()
		{
			Voices vs = new Voices();
			foreach(Voice v in this)
			{
				// Each clone is placed again by its name, so a slot whose voice has no number in
				// its name keeps the fresh empty Voice.
				vs.Add(v.Clone());
			}
			return vs;
		}
	}
}
