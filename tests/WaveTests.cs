/*
 * xUnit tests for WaveFile that drive the codec entirely through its static builders and
 * byte-array constructor. They cover an ADPCM round trip with markers, PCM export layout, speed
 * change with marker shifting, clip combining with trimming, and rejection of non-wave or
 * unsupported data. Each test builds its own input, mostly from Signal, so no state is shared
 * between tests.
 */
using System;
using System.IO;
using System.Collections;
using Xunit;

namespace EditVoicepack.Tests
{
	public class WaveTests
	{
		/// <summary>
		/// A voice-like test signal: three tones under a rising and falling envelope.
		/// </summary>
		static short[] Signal(int length)
		{
			short[] data = new short[length];
			for (int i = 0; i < length; i++)
			{
				// Time in seconds at 22050 Hz, the same rate the tests pass to GetAdpcmWaveData.
				double t = i / 22050.0;
				// Half a sine over the whole buffer, so it is zero at index 0 and peaks
				// mid-buffer. The tone amplitudes sum to at most 10500, well inside the short
				// range.
				double envelope = Math.Sin(Math.PI * i / length);
				data[i] = (short)(envelope * (6000 * Math.Sin(2 * Math.PI * 180 * t) + 3000 * Math.Sin(2 * Math.PI * 730 * t) + 1500 * Math.Sin(2 * Math.PI * 2100 * t)));
			}
			return data;
		}

		[Fact]
		public void AdpcmWaveWithMarkersReadsBack()
		{
			short[] input = Signal(6000);
			WaveMarkerCollection markers = new WaveMarkerCollection();
			markers.Add(new WaveMarker(100, "first"));
			markers.Add(new WaveMarker(2500, "second one"));

			WaveFile wave = new WaveFile(WaveFile.GetAdpcmWaveData(22050, input, markers));

			Assert.Equal(22050u, wave.SamplesPerSec);
			Assert.Equal((uint)input.Length, wave.SampleLength);
			Assert.Equal(2, wave.WaveMarkers.Count);
			Assert.Equal(new WaveMarker(100, "first"), wave.WaveMarkers[0]);
			Assert.Equal(new WaveMarker(2500, "second one"), wave.WaveMarkers[1]);
			double error = 0, signal = 0;
			short[] output = wave.GetRawData();
			for (int i = 0; i < input.Length; i++)
			{
				// Output is indexed up to input.Length, which relies on the SampleLength check
				// above.
				error += Math.Pow(output[i] - input[i], 2);
				signal += Math.Pow(input[i], 2);
			}
			// Better than 20 dB signal to noise
			Assert.True(error < signal / 100, "error/signal " + error / signal);
		}

		[Fact]
		public void PcmWaveHasHeaderAndSamples()
		{
			short[] input = Signal(1000);
			WaveFile wave = new WaveFile(WaveFile.GetAdpcmWaveData(22050, input, null));
			byte[] pcm = wave.GetPCMWaveData();

			// A 44-byte header plus two bytes per mono 16-bit sample.
			Assert.Equal(44 + 2 * 1000, pcm.Length);
			BinaryReader br = new BinaryReader(new MemoryStream(pcm));
			Assert.Equal("RIFF", new string(br.ReadChars(4)));
			// The RIFF size excludes the tag and the size field itself: 2044 - 8 = 2036.
			Assert.Equal(pcm.Length - 8, br.ReadInt32());
			Assert.Equal("WAVEfmt ", new string(br.ReadChars(8)));
			// The fmt chunk is 16 bytes, then format tag 1 (PCM) and one channel.
			Assert.Equal(16, br.ReadInt32());
			Assert.Equal(1, br.ReadInt16());
			Assert.Equal(1, br.ReadInt16());
			Assert.Equal(22050, br.ReadInt32());
			// Byte rate is 22050 samples/s times 2 bytes = 44100.
			Assert.Equal(44100, br.ReadInt32());
			// Block align and bits per sample are read together as one Int32 and not checked.
			br.ReadInt32();
			Assert.Equal("data", new string(br.ReadChars(4)));
			Assert.Equal(2000, br.ReadInt32());
			// The last sample sits at byte 44 + 1998.
			Assert.Equal(wave.GetRawData()[999], BitConverter.ToInt16(pcm, 44 + 2 * 999));
		}

		[Fact]
		public void SpeedChangeDropsItsShareAndMovesMarkers()
		{
			short[] input = Signal(1000);
			int[] percentages = { 100, 75, 50 };
			int[] lengths = { 1000, 800, 600 };
			for (int i = 0; i < percentages.Length; i++)
			{
				WaveMarkerCollection markers = new WaveMarkerCollection();
				markers.Add(new WaveMarker(80, "a"));
				markers.Add(new WaveMarker(110, "b"));
				short[] output = WaveFile.GetChangedSpeedRawWaveData(input, percentages[i], markers);
				Assert.Equal(lengths[i], output.Length);
				if (percentages[i] == 100)
				{
					Assert.Equal(input, output);
					Assert.Equal(80u, markers[0].Position);
					Assert.Equal(110u, markers[1].Position);
				}
				else
				{
					// The first sequence is dropped, and its marker goes to the start
					Assert.Equal(0u, markers[0].Position);
					// Marker 110 lands at 10 at both 75% and 50%, so each reduced speed removes
					// the first 100 samples.
					Assert.Equal(10u, markers[1].Position);
				}
			}
			// 50% is the lowest accepted speed, and speeds above 100% are rejected.
			Assert.Throws<ArgumentException>(delegate { WaveFile.GetChangedSpeedRawWaveData(input, 49, null); });
			Assert.Throws<NotSupportedException>(delegate { WaveFile.GetChangedSpeedRawWaveData(input, 101, null); });
		}

		[Fact]
		public void CombineTrimsMiddleAndLastClipAlike()
		{
			short[] clip = new short[100];
			for (int i = 0; i < clip.Length; i++)
				clip[i] = 5000;
			clip[0] = 50;
			clip[20] = 20;
			clip[21] = 21;

			// The empty middle clip adds nothing. 160 = 2 × 80 means each clip keeps only indices
			// 20 to 99.
			short[] combined = WaveFile.CombineRawWaveData(new short[][] { clip, new short[0], clip });

			Assert.Equal(160, combined.Length);
			Assert.Equal(20, combined[0]);
			// The second clip also starts at its index 20, so it is trimmed like the first.
			Assert.Equal(20, combined[80]);
			// Passing false disables trimming, so two full 100-sample clips remain.
			Assert.Equal(200, WaveFile.CombineRawWaveData(new short[][] { clip, clip }, false).Length);
		}

		[Fact]
		public void ReaderRefusesOtherData()
		{
			// Sixty-four zero bytes carry no RIFF header.
			Exception e = Assert.Throws<FileLoadException>(delegate { new WaveFile(new byte[64]); });
			Assert.Equal("The stream does not contain wave data", e.Message);

			byte[] pcm = WaveFile.GetPCMWaveData(22050, Signal(100));
			// A valid PCM wave is still refused because the reader accepts only its own ADPCM
			// format.
			e = Assert.Throws<FileLoadException>(delegate { new WaveFile(pcm); });
			Assert.Equal("Unhandled wave format", e.Message);

			byte[] stereo = WaveFile.GetAdpcmWaveData(22050, Signal(100), null);
			// Byte 22 is the channel-count field of the fmt chunk, so 2 marks the data as stereo.
			stereo[22] = 2;
			e = Assert.Throws<FileLoadException>(delegate { new WaveFile(stereo); });
			Assert.Equal("Unhandled wave format", e.Message);
		}
	}
}
