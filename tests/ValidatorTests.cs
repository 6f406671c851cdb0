/*
 * Tests the validation rules over a store of modifications, against a voicepack that knows two
 * identifiers, one of them with a hyphen. Add marks each modification Included before storing it.
 * The tests check which violation codes each modification gets. They also check how ignoring codes
 * clears the active list and the error flags, and how a special phrase's keywords are matched to
 * wave markers.
 */
using System;
using System.Collections;
using Xunit;

namespace EditVoicepack.Tests
{
	public class ValidatorTests
	{
		/// <summary>
		/// Sorting lets the assertions compare codes without depending on the order in which the
		/// rules ran.
		/// </summary>
		static string[] Codes(Validator[] validators)
		{
			ArrayList codes = new ArrayList();
			foreach (Validator v in validators)
				codes.Add(v.Code);
			codes.Sort();
			return (string[])codes.ToArray(typeof(string));
		}

		static GvpHandler Gvp()
		{
			return new GvpHandler(ModificationTests.VoiceNames(), new GvbIdentifier[] {
				new GvbIdentifier("AIRLINE BRIT-AIR", 1), new GvbIdentifier("AIRLINE KLM", 2) });
		}

		static Modification Add(LocalDataStorage lds, string identifier, string phrase)
		{
			Modification m = ModificationTests.NewModification(identifier, phrase);
			m.IncludedState = IncludedStates.Included;
			lds.Modifications.Add(m);
			return m;
		}

		[Fact]
		public void ValidateFlagsABadModificationUntilItsCodesAreIgnored()
		{
			LocalDataStorage lds = new LocalDataStorage();
			lds.DiviatingCallsigns.Add(new DiviatingCallsign("Brit Air", "Speedbird"));
			Modification good = Add(lds, "AIRLINE SPEEDBIRD", "Speedbird");
			// This one modification breaks several rules at once. It has a lower-case phrase, an
			// identifier that equals the voicepack's BRIT-AIR once the hyphen is dropped, an
			// airline covered by a diviating callsign, no comment, and one voice without segments.
			Modification bad = Add(lds, "AIRLINE BRITAIR", "britair");
			bad.Comment = "";
			bad.Voices["Voice3"].SoundSegments.Clear();

			Validator.Validate(Gvp(), lds);

			Assert.Empty(good.ActiveValidationViolations);
			Assert.False(good.ValidationError);
			Assert.Equal(new string[] { "CommentFormat", "DiviatingCallsign", "IdentifierInFS", "MissingData", "PhraseCase" }, Codes(bad.ActiveValidationViolations));
			Assert.True(bad.ValidationError);
			Assert.True(lds.Modifications.ValidationError);
			foreach (Validator v in bad.ValidationViolations)
			{
				if (v.Code == "DiviatingCallsign")
					Assert.Contains("already available in EditVoicepack", v.Description);
				if (v.Code == "IdentifierInFS")
					Assert.Contains("\"BRIT-AIR\"", v.Description);
				if (v.Code == "MissingData")
					Assert.Equal("Missing sound.", v.Text);
			}

			// Ignoring every raised code clears the active list, and also the error flags of both
			// the modification and the store.
			bad.IgnoredValidations = Codes(bad.ValidationViolations);
			Assert.Empty(bad.ActiveValidationViolations);
			Assert.False(bad.ValidationError);
			Assert.False(lds.Modifications.ValidationError);
		}

		[Fact]
		public void VariationDuplicateAndRejectedRules()
		{
			LocalDataStorage lds = new LocalDataStorage();
			Modification klm = Add(lds, "AIRLINE KLM", "Klm");
			klm.UseVariation = true;
			// KLM has 2 variations in the voicepack, so the valid numbers are 0 to 1, and 2 is out
			// of range.
			klm.Variation = 2;
			Modification unknown = Add(lds, "AIRLINE FOO", "Foo");
			// Using variations on an identifier the voicepack lacks gets a violation saying that
			// no entry exists.
			unknown.UseVariation = true;
			Modification first = Add(lds, "AIRLINE FOO-BAR", "Foo-Bar");
			// FOO-BAR and FOOBAR are duplicates, since they differ only by a hyphen. The second
			// one's phrase Foo-Bar also fails to match its identifier FOOBAR, which gives it
			// PhraseMatchId.
			Modification second = Add(lds, "AIRLINE FOOBAR", "Foo-Bar");
			// A modification whose request was rejected is expected to get no violations of its
			// own, despite its lower-case phrase.
			Modification rejected = Add(lds, "AIRLINE FOOBAR", "foobar");
			rejected.Request = new Request();
			rejected.Request.State = States.Rejected;

			Validator.Validate(Gvp(), lds);

			Assert.Equal(new string[] { "OverrideIdentifierNotInFS" }, Codes(klm.ValidationViolations));
			Assert.Contains("variations 0 to 1", klm.ValidationViolations[0].Description);
			Assert.Equal("Flight Simulator does not include any entry with the specified identifier.", unknown.ValidationViolations[0].Description);
			Assert.Equal(new string[] { "Duplicate" }, Codes(first.ValidationViolations));
			Assert.Equal(new string[] { "Duplicate", "PhraseMatchId" }, Codes(second.ValidationViolations));
			Assert.Empty(rejected.ValidationViolations);

			// A non-overridable code stays active when it is ignored
			Validator.RunAdminClientValidators = true;
			try
			{
				// With admin checks on, the request attached here gives the modification
				// AdminNotReadyUpload.
				first.Request = new Request();
				Validator.Validate(Gvp(), lds);
			}
			finally
			{
				// The flag is static, so it is reset in finally to keep it out of other tests.
				Validator.RunAdminClientValidators = false;
			}
			first.IgnoredValidations = new string[] { "Duplicate", "AdminNotReadyUpload" };
			// Duplicate can be ignored, but AdminNotReadyUpload cannot, so that code alone stays
			// active and keeps both error flags set.
			Assert.Equal(new string[] { "AdminNotReadyUpload" }, Codes(first.ActiveValidationViolations));
			Assert.True(first.ValidationError);
			Assert.True(lds.Modifications.ValidationError);
		}

		[Fact]
		public void SpecialPhraseKeywordsMustMatchTheMarkers()
		{
			LocalDataStorage lds = new LocalDataStorage();
			// Markers are matched by position to the angle-bracketed keywords of a SPECIAL phrase.
			// Every voice of this modification has one 'time' marker and passes.
			Modification m = Add(lds, "SPECIAL GREETING", "Good <time>");
			foreach (Voice v in m.Voices)
				v.WaveMarkers.Add(new WaveMarker(5, "time"));
			Modification twice = Add(lds, "SPECIAL FAREWELL", "Good <time>");
			twice.Voices["Voice0"].WaveMarkers.Add(new WaveMarker(5, "time"));
			// A second 'time' marker in Voice0 has no keyword at position 2. The voices without
			// markers add no violation.
			twice.Voices["Voice0"].WaveMarkers.Add(new WaveMarker(9, "time"));

			Validator.Validate(Gvp(), lds);

			Assert.Empty(m.ValidationViolations);
			Assert.Equal(new string[] { "WaveMarkerNotMatching" }, Codes(twice.ValidationViolations));
			Assert.Equal("Voice0: The marker at position 2 is named 'time' while the phrase has no keyword at this position", twice.ValidationViolations[0].Text);
		}
	}
}
