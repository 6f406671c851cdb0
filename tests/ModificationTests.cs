/*
 * Tests that a modification keeps its data through the XmlSerializer form and through the V10 file
 * format. It also tests that clones and copies still follow their groups. NewModification builds
 * the shared fixture: each of the eleven voice slots gets the same phrase and one segment named
 * after the voice, from sample 10 to 900 at variation 2. Other test classes reuse that fixture.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Xunit;

namespace EditVoicepack.Tests
{
	public class ModificationTests
	{
		/// <summary>
		/// One name per voice slot, Voice0 upward. Tests hand the same list to GvpHandler.
		/// </summary>
		internal static string[] VoiceNames()
		{
			string[] names = new string[LocalDataStorage.NumberOfVoices];
			for (int i = 0; i < names.Length; i++)
				names[i] = "Voice" + i;
			return names;
		}

		/// <summary>
		/// A modification whose every voice has the phrase and one sound segment.
		/// </summary>
		internal static Modification NewModification(string identifier, string phrase)
		{
			Modification m = new Modification();
			m.Identifier = identifier;
			m.Author = "Author";
			m.Comment = "Foo Air (Norway)";
			foreach (string name in VoiceNames())
			{
				Voice v = new Voice();
				v.Name = name;
				v.Phrase = phrase;
				SoundSegment s = new SoundSegment();
				s.Identifier = name + ".wav";
				s.StartSample = 10;
				s.EndSample = 900;
				s.Variation = 2;
				v.SoundSegments.Add(s);
				m.Voices.Add(v);
			}
			return m;
		}

		[Fact]
		public void XmlSerializerRoundTrip()
		{
			Group group = new Group();
			Modification m = NewModification("AIRLINE FOO", "Foo");
			m.UseVariation = true;
			m.Variation = 3;
			m.IncludedState = IncludedStates.Included;
			// Voices are indexed by name, and the marker is placed on one voice only, so that the
			// others can be checked as empty.
			m.Voices["Voice4"].WaveMarkers.Add(new WaveMarker(120, "mark"));
			m.GroupReferences.Add(new GroupReference(group));
			m.IgnoredValidations = new string[] { "PhraseCase" };

			XmlSerializer xs = new XmlSerializer(typeof(Modification));
			StringWriter writer = new StringWriter();
			xs.Serialize(writer, m);
			// The round trip should keep the GuidId and the timestamp text as well as the edited
			// data.
			Modification back = (Modification)xs.Deserialize(new StringReader(writer.ToString()));

			Assert.Equal(m.GuidId, back.GuidId);
			Assert.Equal(m.TimestampText, back.TimestampText);
			Assert.Equal("AIRLINE FOO", back.Identifier);
			Assert.True(back.UseVariation);
			Assert.Equal(3, back.Variation);
			Assert.Equal(IncludedStates.Included, back.IncludedState);
			Assert.Equal("Foo Air (Norway)", back.Comment);
			Assert.Equal("Voice10", back.Voices["Voice10"].Name);
			Assert.Equal("Foo", back.Voices["Voice10"].Phrase);
			SoundSegment s = back.Voices["Voice7"].SoundSegments[0];
			Assert.Equal("Voice7.wav", s.Identifier);
			Assert.Equal(10u, s.StartSample);
			Assert.Equal(900u, s.EndSample);
			Assert.Equal(2, s.Variation);
			Assert.Equal(new WaveMarker(120, "mark"), back.Voices["Voice4"].WaveMarkers[0]);
			// A voice without markers reads back with an empty collection. Assert.Empty would
			// throw on null.
			Assert.Empty(back.Voices["Voice3"].WaveMarkers);
			Assert.Equal(group.GuidId, back.GroupReferences[0].GuidId);
			Assert.Equal(new string[] { "PhraseCase" }, back.IgnoredValidations);
		}

		[Fact]
		public void V10FormatReadsBackIntoTheMatchingCustomGroup()
		{
			// The identifier is written in mixed case and is expected to read back in upper case.
			Modification m = NewModification("AIRLINE Foo", "Foo");
			// An empty phrase is written on purpose, to check how reading fills it in.
			m.Voices["Voice2"].Phrase = "";
			m.Voices["Voice9"].WaveMarkers.Add(new WaveMarker(5, "m"));
			string path = Path.GetTempFileName();
			m.WriteToV10Format(path);

			LocalDataStorage lds = new LocalDataStorage();
			Group custom = new Group();
			custom.IdentifierPrefix = "AIRLINE";
			lds.GroupsRoot.Items.Add(custom);
			GvpHandler gvp = new GvpHandler(VoiceNames(), new GvbIdentifier[0]);
			XmlDocument doc = new XmlDocument();
			doc.Load(path);
			Modification back = new Modification();
			// Reading takes the first child of the document element as the modification. It needs
			// the data store, to find a group whose prefix fits the identifier and to register the
			// result there.
			back.ReadFromV10Format(doc.DocumentElement.FirstChild, lds, gvp);

			Assert.Equal("AIRLINE FOO", back.Identifier);
			Assert.False(back.UseVariation);
			Assert.Equal("Author", back.Author);
			Assert.Equal("Foo Air (Norway)", back.Comment);
			// An empty phrase takes the last phrase that the file has
			Assert.Equal("Foo", back.Voices["Voice2"].Phrase);
			Assert.Equal(900u, back.Voices["Voice0"].SoundSegments[0].EndSample);
			Assert.Equal(new WaveMarker(5, "m"), back.Voices["Voice9"].WaveMarkers[0]);
			Assert.Equal(custom.GuidId, back.GroupReferences[0].GuidId);
			// With the matching group attached and no state of its own, the modification counts as
			// included. It is also found in lds.Modifications under its id.
			Assert.True(back.IsIncluded);
			Assert.Same(back, lds.Modifications[back.GuidId]);

			// A store without a group for the AIRLINE prefix makes reading throw a plain Exception
			// that names the upper-cased identifier.
			Exception e = Assert.Throws<Exception>(delegate { new Modification().ReadFromV10Format(doc.DocumentElement.FirstChild, new LocalDataStorage(), gvp); });
			Assert.Equal("Unknown voicepack modification identifier: AIRLINE FOO", e.Message);
		}

		[Fact]
		public void CloneAndCopyKeepTheirGroups()
		{
			LocalDataStorage lds = new LocalDataStorage();
			Group group = new Group();
			lds.GroupsRoot.Items.Add(group);
			Modification m = NewModification("AIRLINE FOO", "Foo");
			m.GroupReferences.Add(new GroupReference(group));
			// Clone and CopyFrom both keep the group references, so excluding the group afterwards
			// is seen by both.
			Modification clone = m.Clone();
			Modification copy = new Modification();
			copy.CopyFrom(m);

			Assert.True(clone.IsIncluded);
			Assert.True(copy.IsIncluded);
			group.IncludedState = IncludedStates.Excluded;
			Assert.False(clone.IsIncluded);
			Assert.False(copy.IsIncluded);

			lds.Modifications.Add(clone);
			lds.Modifications.Add(copy);
			// Both carry AIRLINE FOO but are excluded through their group at this point, and no
			// violations are expected for either.
			Validator.Validate(new GvpHandler(VoiceNames(), new GvbIdentifier[0]), lds);
			Assert.Empty(clone.ValidationViolations);
			Assert.Empty(copy.ValidationViolations);
		}
	}
}
