/*
 * Builds one modification from the MS ADPCM wave named on the command line, in the way the editor
 * does. Every voice slot gets the file name in upper case as its phrase, and one sound segment
 * that covers the whole wave. The modification goes into a fresh local data store under an
 * Airlines group with prefix AIRLINE. It is validated against a voicepack handler that knows the
 * voice names but no identifiers, and any active violations are printed. Then the V10 XML, a
 * binary package and a PCM copy of the wave are written to the output folder, and the modification
 * is sent as a new request unless the handler refuses it.
 */
using System;
using System.Data;
using System.IO;

namespace EditVoicepack.Example
{
	/// <summary>
	/// Makes a modification from one MS ADPCM wave as the editor does, writes its files, and
	/// uploads it as the request server takes it.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.WriteLine("usage: dotnet run --project example -- <ms-adpcm wave> <out-folder>");
				return 1;
			}
			// The full path is taken before the current directory is changed further down, so the
			// output files still land where the user meant.
			string folder = Path.GetFullPath(args[1]);
			Directory.CreateDirectory(folder);

			WaveFile wave = new WaveFile(args[0]);
			Console.WriteLine("{0}: {1} Hz, {2} samples", args[0], wave.SamplesPerSec, wave.SampleLength);
			foreach (WaveMarker marker in wave.WaveMarkers)
				Console.WriteLine("marker {0}", marker);

			LocalDataStorage lds = new LocalDataStorage();
			Group airlines = new Group();
			airlines.Name = "Airlines";
			airlines.IdentifierPrefix = "AIRLINE";
			lds.GroupsRoot.Items.Add(airlines);
			string[] voiceNames = new string[LocalDataStorage.NumberOfVoices];
			for (int i = 0; i < voiceNames.Length; i++)
				voiceNames[i] = "Voice" + i;
			// No identifiers are passed, so lookups in this handler's identifier collection find
			// nothing.
			GvpHandler gvpHandler = new GvpHandler(voiceNames, new GvbIdentifier[0]);

			string name = Path.GetFileNameWithoutExtension(args[0]).ToUpper();
			Modification m = new Modification();
			m.Identifier = "AIRLINE " + name;
			foreach (string voiceName in voiceNames)
			{
				Voice voice = new Voice();
				voice.Name = voiceName;
				voice.Phrase = name;
				SoundSegment segment = new SoundSegment();
				segment.Identifier = Path.GetFileName(args[0]);
				// EndSample holds the index of the last sample, so a wave of 1000 samples gives a
				// segment ending at 999.
				segment.EndSample = wave.SampleLength - 1;
				voice.SoundSegments.Add(segment);
				m.Voices.Add(voice);
			}
			m.GroupReferences.Add(new GroupReference(airlines));
			lds.Modifications.Add(m);
			// Validation fills the modification's violation lists, which the loop below reads.
			Validator.Validate(gvpHandler, lds);
			foreach (Validator v in m.ActiveValidationViolations)
				Console.WriteLine("{0}: {1}", v.Code, v.Text);

			m.WriteToV10Format(Path.Combine(folder, name + ".xml"));
			new BinaryPackageWriter(Guid.NewGuid().ToString(), "Example", name, 1, "1.0", "", new Modification[] { m }).Save(Path.Combine(folder, name + ".evp"));
			File.WriteAllBytes(Path.Combine(folder, name + ".pcm.wav"), wave.GetPCMWaveData());

			// The request data file is made in the current directory
			Directory.SetCurrentDirectory(folder);
			// Initialize reads back any requests already in the data file.
			ModReqDataHandler handler = ModReqDataHandler.Initialize();
			string refusal = handler.CanUpload(m.Identifier);
			// CanUpload returns an empty string when the identifier may be uploaded, and otherwise
			// a reason, which is printed in place of sending.
			if (refusal == "")
				Console.WriteLine(handler.NewRequest("add", m.Comment, "Example", "", "1.0", "", 0, m));
			else
				Console.WriteLine(refusal);
			// Prints the first six columns of every row the pending view holds.
			foreach (DataRowView row in handler.GetDataView(States.Pending))
				Console.WriteLine("{0} {1} {2} {3} {4} {5}", row[0], row[1], row[2], row[3], row[4], row[5]);
			return 0;
		}
	}
}
