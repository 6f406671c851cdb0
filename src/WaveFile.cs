using System;
using System.IO;
using System.Collections;
using System.Text;

namespace EditVoicepack
{
	/// <summary>
	/// Reads mono ADPCM wave data and writes ADPCM and PCM wave data.
	/// </summary>
	public class WaveFile
	{
		uint samplesPerSec;
		ushort blockAlign;
		AdpcmCoef[] coefList;
		int samplesPerBlock;
		uint sampleLength;
        short[] data;
        private bool firstNibbleRead = true;
        private byte nibbleReadByte;

        private static short[] adaptationTable = new short[16] {
                                                   230, 230, 230, 230, 307, 409, 512, 614,
                                                   768, 614, 512, 409, 307, 230, 230, 230 };

        // Store the wave marker colleciton
        private WaveMarkerCollection waveMarkers = new WaveMarkerCollection();

		public WaveFile(string path)
		{
			Stream stream = new FileStream(path, FileMode.Open, FileAccess.Read);
			try
			{
				LoadFromStream(stream);
			}
			finally
			{
				stream.Close();
			}
		}

		public WaveFile(byte[] fileData)
		{
			Stream stream = new MemoryStream(fileData, false);
			LoadFromStream(stream);
			stream.Close();
		}

		public void LoadFromStream(Stream stream)
		{
			// The whole stream is buffered, so Length must be known and fit in an int.
			int dataLength = (int)stream.Length;
			byte[] bytes = new byte[dataLength];

			int pos = 0;

			while(pos < dataLength)
			{
				// Read may return fewer bytes than asked; the loop repeats until the buffer is
				// full, and a stream that returns 0 early would never leave it.
				pos += stream.Read(bytes, pos, dataLength - pos);
			}

			BinaryReader br = new BinaryReader(new MemoryStream(bytes, false));

			// check for 4 bytes RIFF
			if(br.ReadInt32() != 'R' + ('I' << 8) + ('F' <<16) + ('F' << 24))
			{
				throw new FileLoadException("The stream does not contain wave data");
			}
 
			// The RIFF size may be smaller than the stream but never larger; for example a 1000
			// byte file allows a size of at most 992.
			if(br.ReadInt32() > (dataLength - 8))
			{
				throw new FileLoadException("The stream is corrupted - file sizes do not match.");
			}

			// check for WAVE
			if(br.ReadInt32() != 'W' + ('A' << 8) + ('V' << 16) + ('E' << 24))
			{
				throw new FileLoadException("The stream does not contain wave data");
			}

			// The chunks must appear in exactly this order: fmt, fact, data, an optional smpl, and
			// then cue followed by LIST.
			ReadFmtChunk(br);
			ReadFactChunk(br);

            ReadDataChunk(br);
            
			IgnoreSmplChunk(br);

            // Load in the wave locator chunks
            if (br.BaseStream.Position < br.BaseStream.Length)
            {
                // When anything follows the data and smpl chunks, it must be a cue chunk and then
                // a LIST chunk, or loading throws.
                CueEntry[] cues = this.ReadCueChunk(br);
                this.ReadListChunk(br, cues);
            }

			// Check if we have other chunks left
            while (br.BaseStream.Position < br.BaseStream.Length)
            {
                br.ReadBytes(4); // chunk type
                int length = br.ReadInt32();


                // Skip this chunk
                br.ReadBytes(length);
            }
		
			br.Close();
		}

		public uint SamplesPerSec
		{
			get
			{
				return samplesPerSec;
			}
		}

		private void ReadFmtChunk(BinaryReader br)
		{
			// check for fmt
			if(br.ReadInt32() != 'f' + ('m' << 8) + ('t' << 16) + (' ' << 24))
			{
				throw new FileLoadException("Unhandled wave format");
			}

			// check for 50 length of fmt chunk
			if(br.ReadInt32() != 50)
			{
				throw new FileLoadException("Unhandled wave format");
			}

			// check for wFormatTag
			if(br.ReadInt16() != 2)
			{
				throw new FileLoadException("Unhandled wave format");
			}

			// check for nChannels
			if(br.ReadUInt16() != 1)
			{
				throw new FileLoadException("Unhandled wave format");
			}

			samplesPerSec = br.ReadUInt32();
            // The byte rate is not used; decoding relies only on the samples per block and the
            // coefficient list.
            br.ReadUInt32(); //aveBytesPerSec
			blockAlign = br.ReadUInt16();

			// check for wBitsPerSample
			if(br.ReadUInt16() != 4)
			{
				throw new FileLoadException("Unhandled wave format");
			}

            br.ReadUInt16(); // extraSize
            // Every block decodes this many samples, and the decoder trusts the value without
            // checking it against blockAlign.
            this.samplesPerBlock = br.ReadUInt16(); // wSamplesPerBlock
			ushort numCoefs = br.ReadUInt16(); // wNumCoef
			coefList = new AdpcmCoef[numCoefs];

			for(int i = 0; i < numCoefs; ++i)
			{
				coefList[i] = new AdpcmCoef();
				coefList[i].coef1 = br.ReadInt16();
				coefList[i].coef2 = br.ReadInt16();
			}
		}

		public uint SampleLength
		{
			get
			{
				return sampleLength;
			}
		}

		public short[] Data
		{
			get
			{
				return (short[])data.Clone();
			}
		}

		private void ReadFactChunk(BinaryReader br)
		{
            // Check for "fact" tag
            if (br.ReadInt32() != ('f' + ('a' << 8) + ('c' << 16) + ('t' << 24)))
			{
				throw new FileLoadException("Unhandled wave format");
			}

			int byteSize = br.ReadInt32(); // our chunk size
			sampleLength = br.ReadUInt32();

            // Every encoded byte holds at most two samples, so the remaining
            // stream bounds the number of samples it can contain
            if (sampleLength > (br.BaseStream.Length - br.BaseStream.Position) * 2)
            {
                throw new FileLoadException("The stream is corrupted - sample length does not match the file size.");
            }

            // Create a data array for the sample length
			data = new short[sampleLength];

			// A fact chunk longer than 4 bytes has its extra bytes skipped so the next chunk
			// starts at the right place.
			if(byteSize > 4)
			{
				br.ReadBytes(byteSize - 4);
			}
		}

		private void IgnoreSmplChunk(BinaryReader br)
		{
			long pos = br.BaseStream.Position;
			byte[] b = br.ReadBytes(4);
			string smplTag = ASCIIEncoding.ASCII.GetString(b);
			
			if(smplTag != "smpl")
			{
				// This is not a sampler chunk - reset stream back and return
				br.BaseStream.Position = pos;
				return;
			}
			
			int byteSize = br.ReadInt32();
			br.ReadBytes(byteSize);
		}

		private void ReadDataChunk(BinaryReader br)
		{
			// Check data tag
			if(br.ReadInt32() != ('d' + ('a' << 8) + ('t' << 16) + ('a' << 24)))
			{
				throw new FileLoadException("Unhandled wave format");
			}

			int length = br.ReadInt32();
           
			// The declared data length decides where the next chunk starts, whatever the decoding
			// loop actually consumed.
			long endPos = br.BaseStream.Position + length;

			int sampleCount = 0;
            // Read the sample data
            while (sampleCount < this.SampleLength)
            {
                int coef = br.ReadByte();
                // The block's predictor index must select one of the coefficient pairs read from
                // the fmt chunk.
                if (coef >= coefList.Length)
                    throw new FileLoadException("Something went wrong reading the file");

                // 16 bit signed initial delta for ADPCM decoding algorithm
                short delta = br.ReadInt16();

                // Inital samples for ADPCM decoding algorithm
                short sample1 = br.ReadInt16();
                short sample2 = br.ReadInt16();

                // Store the initial samples, oldest first, while there is room left
                if (sampleCount < this.sampleLength) data[sampleCount++] = sample2;
                if (sampleCount < this.sampleLength) data[sampleCount++] = sample1;

                // The two header samples count toward samplesPerBlock, so each block adds
                // samplesPerBlock - 2 nibbles.
                for (int i = 0; i < this.samplesPerBlock - 2; ++i)
                {
                    int predictedSample = (sample1 * coefList[coef].coef1 +
                        sample2 * coefList[coef].coef2) / 256;

                    // Read sample
                    short sample = ReadNibble(br);
                    short sampleCopy = sample;

                    // This sign-extends the 4 bit nibble; for example 0xE becomes -2.
                    if ((sample & 8) != 0) sampleCopy |= unchecked((short)0xFFF0);

                    // Add the scaled nibble to the prediction
                    int calcSample = predictedSample + (delta * sampleCopy);

                    // Clamp sample to the 16 bit range
                    if (calcSample > short.MaxValue) calcSample = short.MaxValue;
                    if (calcSample < short.MinValue) calcSample = short.MinValue;
                
                    // Adapt the delta
                    delta = (short)((delta * adaptationTable[sample]) / 256);
                    if (delta < 16) delta = 16;

                    // Store the sample while there is room left
                    if (sampleCount < this.sampleLength) data[sampleCount++] = (short)calcSample;

                    sample2 = sample1;
                    sample1 = (short)calcSample;
                }
            }

			if(endPos != br.BaseStream.Position)
			{
				// Skips any padding or surplus bytes in the data chunk so the following chunk is
				// read from its real start.
				br.BaseStream.Position = endPos;
			}
		}

        private short ReadNibble(BinaryReader br)
        {
            short b;
            // Decoding takes the high nibble first. This flag persists across blocks, so a block
            // with an odd nibble count shares its last byte with the next block.
            if (firstNibbleRead)
            {
                nibbleReadByte = br.ReadByte();
                firstNibbleRead = false;
                b = (short)(nibbleReadByte >> 4);
            }
            else
            {
                firstNibbleRead = true;
                b = (short)(nibbleReadByte & 0x0F);
            }
            return b;
        }

        class CueEntry
        {
            public uint Identifier;
            public uint Position;
            public uint FccChunk;
            public uint ChunkStart;
            public uint BlockStart;
            public uint SampleOffset;

            public CueEntry()
            {
                this.Identifier = 0;
                this.SampleOffset = 0;
            }
        }

		private CueEntry[] ReadCueChunk(BinaryReader br)
		{
			// "cue "
            string cue = ASCIIEncoding.ASCII.GetString(br.ReadBytes(4));

            if (cue != "cue ")
                throw new FileLoadException("Expected cue chunk, found this: " + cue);

            // Size of cue chunk
            br.ReadInt32();

            // N of cue entitis (loop points)
            int cuePoints = br.ReadInt32();

            // Each cue entry takes 24 bytes of the remaining stream
            if (cuePoints < 0 || cuePoints > (br.BaseStream.Length - br.BaseStream.Position) / 24)
                throw new FileLoadException("The stream is corrupted - cue point count does not match the file size.");

            CueEntry[] cues = new CueEntry[cuePoints];

            // Read all entitis
            for (int i = 0; i < cuePoints; i++)
            {
                cues[i] = new CueEntry();
                cues[i].Identifier = (uint)br.ReadInt32();
                cues[i].Position = (uint)br.ReadInt32();
                cues[i].FccChunk = (uint)br.ReadInt32();
                cues[i].ChunkStart = (uint)br.ReadInt32();
                cues[i].BlockStart = (uint)br.ReadInt32();
                cues[i].SampleOffset = (uint)br.ReadInt32();
            }

            return cues;
		}

		private void ReadListChunk(BinaryReader br, CueEntry[] cues)
		{
            string chunkID = ASCIIEncoding.ASCII.GetString(br.ReadBytes(4));

            if (chunkID != "LIST")
                throw new FileLoadException("Expected cue chunk, found this: " + chunkID);

            int chunkSize = br.ReadInt32();
            bool extraByte = false;
            // RIFF chunks are padded to an even length, and the pad byte is not counted in the
            // size.
            if ((chunkSize % 2) != 0)
                extraByte = true;

            string listType = ASCIIEncoding.ASCII.GetString(br.ReadBytes(4));
            if (listType != "adtl")
                throw new FileLoadException("Expected cue chunk with type 'adtl', found this type instead: " + listType);

            // We already read 4 bytes - so we know from here on out how much to read
            chunkSize -= 4;

            // chunkSize tracks the bytes left in adtl; every labl is assumed to hold exactly an id
            // plus a name.
            while (chunkSize > 0)
            {
                // "labl"
                string labl = ASCIIEncoding.ASCII.GetString(br.ReadBytes(4));
                chunkSize -= 4;
                if (labl != "labl")
                    throw new FileLoadException("Expected label chunk, found this type instead: " + labl);

                int subChunkSize = br.ReadInt32();
                chunkSize -= 4;
                bool extraByteCue = false;
                if ((subChunkSize % 2) != 0)
                    extraByteCue = true;

                uint cuePointID = (uint)br.ReadInt32();
                chunkSize -= 4;
                
                // Subtract the identifier field from the chunksize
                subChunkSize -=4;

                // Read the naming data
                byte[] nameBytes = br.ReadBytes(subChunkSize);
                chunkSize -= nameBytes.Length;
                string name = ASCIIEncoding.ASCII.GetString(nameBytes);
                // The name is stored zero-terminated, and the terminator is removed here.
                string trimmedName = name.TrimEnd(new char[1] {'\0'});

                // Find the cue entry that the names refers to
                CueEntry foundData = null;
                foreach (CueEntry entry in cues)
                {
                    if (entry.Identifier == cuePointID)
                    {
                        foundData = entry;
                        break;
                    }
                }

                // Check if something is wrong
                if (foundData == null)
                    throw new FileLoadException("Unmatched cue entry: " + cuePointID);
                
                // Add the new wave marker (the offset of these markers
                // are relative to the left of the entire
                // *containing* sample, not just of the *chunk*)
                WaveMarker marker = new WaveMarker(foundData.SampleOffset, trimmedName);
                this.waveMarkers.Add(marker);

                // Check if there is an extra byte we need to read
                if (extraByteCue)
                {
                    br.ReadBytes(1);
                    chunkSize--;
                }
            }

            if (extraByte)
            {
                br.ReadBytes(1);
            }
		}

        public WaveMarkerCollection WaveMarkers
        {
            get
            {
                return this.waveMarkers;
            }
        }

		/// <summary>
		/// Retrieves the PCM wave data for the entire sample
		/// </summary>
		/// <returns>PCM wave data</returns>
		public byte[] GetPCMWaveData()
		{
			// SampleLength - 1 wraps around when the sample length is zero, which gives a wave
			// with no samples.
			return GetPCMWaveData(0, SampleLength - 1);
		}

		/// <summary>
		/// Creates PCM wave data from the decoded ADPCM data
		/// 
		/// See documentation for the wave file format for more
		/// information
		/// </summary>
		/// <param name="startSample">From what sample in the decoded ADPCM sequence</param>
		/// <param name="endSample">To what sample in the decoded ADPCM sequence</param>
		/// <returns>A byte array containing the wave data</returns>
		public byte[] GetPCMWaveData(uint startSample, uint endSample)
		{
			return WaveFile.GetPCMWaveData(this.samplesPerSec, data, startSample, endSample);
		}

		/// <summary>
		/// Returns the decoded data of the ADPCM sequence
		/// </summary>
		/// <returns>The decoded data</returns>
		public short[] GetRawData()
		{
			return data;
		}

		/// <summary>
		/// Returns a part of the decoded ADPCM array (including
		/// the start and end sample)
		/// </summary>
		/// <param name="startSample">The start sample</param>
		/// <param name="endSample">The end sample</param>
		/// <returns>An array of raw sample data</returns>
		public short[] GetRawData(uint startSample, uint endSample)
		{
			// Create new data array with the correct length
			short[] newSamples = new short[endSample - startSample + 1];
			// Copy the data
			Array.Copy(data, (int)startSample, newSamples, 0, (int)(endSample - startSample + 1));
			// Return the data
			return newSamples;
		}

		public static byte[] GetPCMWaveData(uint samplesPerSec, short[] rawData)
		{
			return GetPCMWaveData(samplesPerSec, rawData, 0, (uint)(rawData.Length - 1));
		}

		/// <summary>
		/// Returns a PCM wave file of the rawData bounding by start and end sample, inclusive
		/// </summary>
		/// <param name="samplesPerSec">How many samples per second</param>
		/// <param name="rawData">The actual sample values</param>
		/// <param name="startSample">The first sample</param>
		/// <param name="endSample">The last sample</param>
		/// <returns>Returns an byte array containing standard .wav PCM formatted data ready for loading</returns>
		public static byte[] GetPCMWaveData(uint samplesPerSec, short[] rawData, uint startSample, uint endSample)
		{
			// 44 bytes of header plus 2 bytes per 16 bit sample; for example 100 samples give 244
			// bytes.
			uint audioLength = (endSample - startSample + 1) * 2 + 44;
			byte[] outData = new byte[audioLength];
			BinaryWriter bw = new BinaryWriter(new MemoryStream(outData, true), Encoding.ASCII);

			// 4 bytes RIFF
			bw.Write('R');
			bw.Write('I');
			bw.Write('F');
			bw.Write('F');

			// file size (4)
			bw.Write(outData.Length - 8);

			// check for WAVE
			bw.Write('W');
			bw.Write('A');
			bw.Write('V');
			bw.Write('E');

			// check for fmt
			bw.Write('f');
			bw.Write('m');
			bw.Write('t');
			bw.Write(' ');

			// length of fmt chunk
			bw.Write(16);

			// wFormatTag
			bw.Write((short)1);

			// nChannels == 1
			bw.Write((short)1);

			// samplesPerSec
			bw.Write(samplesPerSec);

			// byteRate == samplesPerSec * 2
			bw.Write(samplesPerSec * 2);

			// nBlockAlign == 2
			bw.Write((short)2);

			// wBitsPerSample == 16
			bw.Write((short)16);

			// check for data
			bw.Write('d');
			bw.Write('a');
			bw.Write('t');
			bw.Write('a');

			// length
			bw.Write((endSample - startSample + 1) * 2);

			// write out the converted data; endSample + 1 wraps to 0 for an empty range
			for(uint i = startSample; i < endSample + 1; ++i)
			{
				// Each sample goes out as 2 little-endian bytes, which matches a block alignment
				// of 2.
				bw.Write(rawData[i]);
			}

			bw.Close();

			return outData;
		}

		public byte[] GetChangedSpeedAdpcmWaveData(int percentageLength)
		{
			// Clone the wave marker collection
			WaveMarkerCollection wmc = this.waveMarkers.Clone();
			
			// The markers are moved on the clone, so this file's own markers keep their old
			// positions.
			short[] data = GetChangedSpeedRawWaveData(percentageLength, wmc);
			return GetAdpcmWaveData(this.SamplesPerSec, data, wmc);
		}

		public short[] GetChangedSpeedRawWaveData(int percentageLength, WaveMarkerCollection wmc)
		{
			return WaveFile.GetChangedSpeedRawWaveData(this.GetRawData(), percentageLength, wmc);
		}

		/// <summary>
		/// Gets the raw data of the wave with the speed changed - adapted from the soundtouch
		/// library's pitch changing function, but modified to be more AdpcmEncoder friendly, see
		/// the bottom of method description for more details
		/// </summary>
		/// <param name="rawData">The raw data to change the speed of</param>
		/// <param name="percentageLength">How much of the original length of the sample should the new be?</param>
        /// <param name="wmc">Wave marker collection used to find endpoints for change if such are available</param>
		/// <returns>The raw data of the sample with changed speed</returns>
		public static short[] GetChangedSpeedRawWaveData(short[] rawData, int percentageLength, WaveMarkerCollection wmc)
		{
			// Only 50 to 100 percent is accepted, since the scheme below can only drop audio,
			// never add it.
			if(percentageLength < 50)
				throw new ArgumentException("The percentage length of the changed speed can't be less than 50");
			if(percentageLength > 100)
				throw new NotSupportedException("Slowing down the voice is not supported yet");

			// Calculate how long the new data array is
			ArrayList safeData = new ArrayList(rawData.Length * (percentageLength + 10) / 100);

            int newPosition = -1;
            ArrayList updatedMarkers = new ArrayList();

			// Calculate how many sequences we have
			// - the sequences are just parts of the data processed one at a time
			// - instead of making one huge array that ends up containing the entire result
			//   which in large samples would consume a lot of memory, we calculate on the
			//   smaller sequences and save them to the large resulting array consecutively
			int sequenceLength = 100;
			// This is a ceiling division; for example 250 samples make 3 sequences.
			int numberOfSequences = (rawData.Length + (sequenceLength - 1)) / sequenceLength;
			// The percentage of sequences to drop
			int dropShare = 100 - percentageLength;

			// Manage sequences
			for(int currentSequence = 0; currentSequence < numberOfSequences; ++currentSequence)
			{
				// What state of processing are we in?
				int theState = (currentSequence * dropShare) % 100;
				// Find the first sample in the current sequence
				int firstSample = currentSequence * sequenceLength;
				// Find the last sample in the current sequence
				int lastSample = (currentSequence + 1) * sequenceLength;
				// We must not go over bounds
				if(lastSample > rawData.Length)
					lastSample = rawData.Length;

				// Decide what to do with the sequence: 0 copies it, -1 drops it and
				// 1 blends it with the dropped sequence before it
				int transition = 0;
				// dropShare percent of the sequences are dropped, each one followed by a sequence
				// crossfaded against it: 75 percent length drops one in four, 50 every other one.
				// The last two sequences are never dropped, so the crossfade always has a full
				// following sequence to read.
				if(theState < dropShare && currentSequence < numberOfSequences - 2)
					transition = -1;
				if(theState >= dropShare && theState < 2 * dropShare && currentSequence < numberOfSequences - 1)
					transition = 1;

                // Update wave marker indexing (NOTE: If we are in middle of a raw sequence
                // we move the index accordingly)
                if (wmc != null && wmc.Count > 0)
                {
                    foreach (WaveMarker marker in wmc)
                    {
                        // Update the position of the wave marker for each time we passover
                        // it in the decoding loop
                        if (marker.Position >= firstSample && marker.Position < lastSample)
                        {
                            // Calculate the new position of the marker relative to the new audio
                            // stream.
                            int tempNewPos = safeData.Count;
                            // A marker in a dropped sequence goes to the start of the audio
                            // that follows.
                            if (transition != -1)
                                tempNewPos += (int)(marker.Position - firstSample);
                            // Markers are kept strictly increasing, so two markers never land on
                            // the same sample.
                            if (tempNewPos <= newPosition)
                                tempNewPos = newPosition + 1;
                            // Add the update info to the marker collection
                            updatedMarkers.Add(new WaveMarker((uint)tempNewPos, marker.Name));
                            // Save the last used position
                            newPosition = tempNewPos;
                        }
                    }
                }

				// Process the sequence depending on the transition
				//
				// Now:
				// This method seems more or less pointless now since we don't use pitch change
				// for voicepacks that aren't supposed to be sped up - but I'll still let it all
				// sit as it is in case we need to do it in the future - the sample arrays are there
				// after all and extending the functionality should be a matter of just calculating
				// a new decoded value for each sample we test for ... e.g. add 2 or 3 more values on
				// the end containing slowed down versions of the data etc.
				switch(transition)
				{
					case 0:
						// Normal state, just use the data
						for(int i = firstSample; i < lastSample; ++i)
						{
							safeData.Add(rawData[i]);
						}
						break;
					case 1:
						// End state transition - calculate the new endvalues though
						// - we are reducing, so calculate the value that should be somewhere within
						// timeSize in the original array and use that as end value
						for(int l = 0; l < sequenceLength; l++)
						{
							// The crossfade reads a full sequenceLength, so it relies on this
							// sequence not being the short last one, which the numberOfSequences -
							// 1 check above guarantees.
							short smp1 = rawData[l + firstSample];
							short smp2 = rawData[(l + firstSample) - sequenceLength];
							int int1 = smp1 * l;
							int int2 = smp2 * (sequenceLength - l);
							// A linear fade from the dropped sequence into this one; at l = 0 it
							// is all dropped audio, and at l = 99 it is 99 percent of the current
							// audio.
							int sumVal = ((int1 + int2) / sequenceLength);

							short calcSamp = (short)sumVal;

							safeData.Add(calcSamp);
						}
						break;
				}
			}

            // The caller's collection is replaced in place with the moved markers.
            if (wmc != null)
            {
                wmc.Clear();
                wmc.AddRange(updatedMarkers);
            }

			// Convert arraylist to short arry and return it
			return (short[])safeData.ToArray(typeof(short));
		}

		/// <summary>
		/// Combines all the arrays of raw wave data into one large array with silence removed
		/// </summary>
		/// <param name="rawData">A jagged array containing the two-dimensional jagged arrays</param>
		/// <returns>An array containing the concatenated arrays</returns>
		public static short[] CombineRawWaveData(short[][] rawData)
		{
			return CombineRawWaveData(rawData, true);
		}

		/// <summary>
		/// Combines all the arrays of raw wave data into one large array - and remove silence prior to
		/// the voice data and also silence after the voice data
		/// </summary>
		/// <param name="rawData">The voice data</param>
		/// <param name="avoidNoice">Should we find the silence?</param>
		/// <returns>An array with the raw wave data of several merged arrays</returns>
		public static short[] CombineRawWaveData(short[][] rawData, bool avoidNoice)
		{
			// Amplitude below which a sample counts as quiet
			const int threshold = 100;

			// Declare the arrays that will hold the start and end positions of the samples
			// in the array
			uint[] startPos = new uint[rawData.Length];
			uint[] endPos = new uint[rawData.Length];

			// The length of the combined array
			uint combinedLength = 0;

			// Loop through all the raw wave arrays in the jagged array with voices (don't
			// forget they won't necessarily be full - so we must check for that)
			for(int i = 0; i < rawData.Length; ++i)
			{
                // Check if the current array has anything in it
				if(rawData[i].Length == 0)
					continue;

				startPos[i] = 0;
				endPos[i] = (uint)(rawData[i].Length - 1);

				// Decide if we wanna remove silence?
				if(avoidNoice)
				{
					// Find the first quiet sample or zero crossing near the start
					for(uint bPos = startPos[i]; bPos < ((ulong)rawData[i].Length) - 1 && bPos - startPos[i] < 50; bPos++)
					{
						bool exitFor = false;
						short b1 = rawData[i][bPos];
						short b2 = 0;
						if((bPos + 1) < (ulong)rawData[i].Length - 1)
						{
							// b2 is also present
							b2 = rawData[i][bPos + 1];
						}
						// Is the amplitude between -100 and 100 for 2 samples in a row?
						if(b1 < threshold && b1 > -threshold && b2 < threshold && b2 > -threshold)
						{
							exitFor = true;
						}
							// Have we switched from positive to negative or from negative to positive?
						else if(b1 > 0 && b2 < 0)
						{
							exitFor = true;
						}

						if(exitFor == true)
						{
							startPos[i] = bPos;
							break;
						}
					}

					// Find the last quiet sample or zero crossing near the end
					for(uint bPos = endPos[i]; bPos > 0 && endPos[i] - bPos < 50; bPos--)
					{
						bool exitFor = false;
						short b1 = rawData[i][bPos];
						short b2 = rawData[i][bPos - 1];
						// Is the amplitude between -100 and 100 for 2 samples in a row?
						if(b1 < threshold && b1 > -threshold && b2 < threshold && b2 > -threshold)
						{
							exitFor = true;
						}
							// Have we switched from positive to negative or from negative to positive?
						else if(b1 < 0 && b2 > 0)
						{
							exitFor = true;
						}
						if(exitFor == true)
						{
							endPos[i] = bPos;
							break;
						}
					}
				}

				// Add the size of the segment to the complete size of the segments
				combinedLength += ((endPos[i] - startPos[i]) + 1);
			}

			short[] dataOut = new short[combinedLength];

			// Index for where we're originally going to copy the byte array from
			int startIndex = 0;
			for(int i = 0; i < rawData.Length; ++i)
			{
				// We don't have to copy empty arrays
				if(rawData[i].Length == 0)
					continue;

				int copyLength = (int)(endPos[i] - startPos[i]) + 1;
				Array.Copy(rawData[i], (int)startPos[i], dataOut, startIndex, copyLength);
				startIndex += copyLength;
			}

			return dataOut;
		}

		/// <summary>
		/// Gets the ADPCM WAVE file of the data
		/// 
		/// NOTE: right now only 2-64kbit is supported for data files
		///       when encoding futher .wav files
		/// </summary>
		/// <returns>A byte array that can be written directly to a file for simple saving</returns>
		public static byte[] GetAdpcmWaveData(uint samplesPerSec, short[] data, WaveMarkerCollection waveMarkers)
		{
			// Block size - byte aligned with data
			ushort blockSize = 0x01F4;
 
			// Calculate the size of the resulting array
			// Standard .wav header
			int headerSize = 12;
			// FMT
			headerSize += 58; // size of chunk
			// fact chunk
			headerSize += 12;

			// Wave markers
			int cueChunkDataLength = 0;
			int listChunkDataLength = 0;
			// Check if we have any wave markers
			if(waveMarkers != null && waveMarkers.Count > 0)
			{
				headerSize += 8; // CueChunk header
				cueChunkDataLength += 4; // Number of entries in cue data chunk
				cueChunkDataLength += (24 * waveMarkers.Count);
				headerSize += cueChunkDataLength;

				headerSize += 8; // List chunk header
				listChunkDataLength += 4; // adtl type chunk
				foreach(WaveMarker marker in waveMarkers)
				{	
					// cue data + types + chunk ids
					listChunkDataLength += 12;
					// Add byte for zero-termination of string
					int stringWithZeroTerminationLength = ASCIIEncoding.ASCII.GetBytes(marker.Name).Length + 1; 
					listChunkDataLength += stringWithZeroTerminationLength;
					// Round up to make adjust for even lengths
					if((stringWithZeroTerminationLength % 2) != 0)
						listChunkDataLength++;
				}
				headerSize += listChunkDataLength;
			}

			// Adjust for sample block size
			int numBlocks = (data.Length + blockSize - 1) / blockSize;

			// Allocate room for entire file
			headerSize += numBlocks * 256 + 8;

			byte[] outData = new byte[headerSize];

			BinaryWriter bw = new BinaryWriter(new MemoryStream(outData, true), Encoding.ASCII);

			// 4 bytes RIFF
			bw.Write('R');
			bw.Write('I');
			bw.Write('F');
			bw.Write('F');

			// file size (4)
			bw.Write(outData.Length - 8);

			// check for WAVE
			bw.Write('W');
			bw.Write('A');
			bw.Write('V');
			bw.Write('E');

			// check for fmt
			bw.Write('f');
			bw.Write('m');
			bw.Write('t');
			bw.Write(' ');

			// length of fmt chunk - 50 bytes

			int chunkSize = 50;

			bw.Write(chunkSize);

			// wFormatTag == 2
			bw.Write((ushort)2);

			// nChannels == 1
			bw.Write((short)1);

			// samplesPerSec
			bw.Write(samplesPerSec);

			// datarate = samplesPerSec / 2
			bw.Write(samplesPerSec / 2);
			
			// wBlockAlign
			bw.Write((ushort)0x100);

			// wBitsPerSample
			bw.Write((ushort)4);

			// wExtraSize
			bw.Write((ushort)32);

			// wSamplesPerBlock
			bw.Write(blockSize); // this equals blockSize

			// wNumCoef
			bw.Write((ushort)7);

			// coef list
            short[] coefs = { 256, 0, 512, -256, 0, 0, 192, 64, 240, 0, 460, -208, 392, -232 };
            foreach (short coef in coefs)
            {
                bw.Write(coef);
            }

			// fact chunk
			bw.Write('f');
			bw.Write('a');
			bw.Write('c');
			bw.Write('t');
			bw.Write((uint)4);
			bw.Write((uint)data.Length);

			// check for data
			bw.Write('d');
			bw.Write('a');
			bw.Write('t');
			bw.Write('a');

			// dataLength = number of blocks * blockSize
			bw.Write((uint)(numBlocks * 256));

			// Predictor 6 selects the pair 392 and -232 that the prediction below hard-codes. The
			// step starts at 16, the same as the decoder's minimum.
			byte headerByte = 6;
			// headerWord carries the adapted step from one block into the next, and each block
			// header writes its current value.
			short headerWord = 0x0010;

			// Spread out samples - well, since we're writing out wav-data, they are already spread out - 
			// we're just translating the individual data bits and don't need to worry about spreading them
			// out afterwards
			uint cpos = 0;

			// Loop through all the ADPCM blocks
			for (int blockIndex = 0; blockIndex < numBlocks; blockIndex++)
			{
				// Write ADPCM header
				bw.Write(headerByte);
				bw.Write(headerWord);

				// Calculate the delta samples for the data block starts	
				short sample1 = (cpos < data.Length) ? data[cpos++] : (short)0; // Older
				// The last block is padded with zero samples, so a decoder can return up to
				// blockSize - 1 extra samples, and the fact chunk gives the true count.
				short sample2 = (cpos < data.Length) ? data[cpos++] : (short)0; // Newer

				// Write inital delta starting values dt[] into the decoded sequence
				bw.Write(sample2);
				bw.Write(sample1);

				byte nibbleHolder = 0;

				// Loop through the encoded samples, save the mode we're currently using, that is 0 in our case
				for (int j = 0; j < blockSize - 2; j++)
				{
					// Read the next samples, finest we should get to end of data without going out of bounds
					// the length of the wave file should be evenly dividable with the size of the blocks...
					short sample3 = (cpos < data.Length) ? data[cpos++] : (short)0;

					// Like the decoder, the prediction uses the rebuilt samples.
					int prediction = (sample2 * 392 + sample1 * -232) / 256;

					// nibble = (newSample - prediction) / delta
					int nibbleValue = (sample3 - prediction) / headerWord;

					// Clamp the nibble to its 4 bit range
					if (nibbleValue > 7)
						nibbleValue = 7;
					if (nibbleValue < -8)
						nibbleValue = -8;

					// Hold every even nibble and write it together with the next one
					if ((j & 1) == 0)
					{
						nibbleHolder = (byte)(nibbleValue & 0x0F);
					}
					else
					{
						// Write the first sample in the first 4 bits and the second
						// sample in the next 4 bits
						bw.Write((byte)((nibbleHolder << 4) | (nibbleValue & 0x0F)));
					}

					// Rebuild the sample as the decoder will, clamped to the 16 bit range
					int rebuilt = prediction + nibbleValue * headerWord;
					if (rebuilt > short.MaxValue) rebuilt = short.MaxValue;
					if (rebuilt < short.MinValue) rebuilt = short.MinValue;

					// dw = dw * adaptationTable[nibbleValue & 0x0F] / 256
					headerWord = (short)(headerWord * adaptationTable[nibbleValue & 0x0F] / 256);
					if (headerWord < 16)
						headerWord = 16;

					// Swap samples
					sample1 = sample2;
					sample2 = (short)rebuilt;
				} //Samples for loop
			} // Block for loop

            // Save wave markers if any
            if (cueChunkDataLength > 0)
            {
                bw.Write('c');
                bw.Write('u');
                bw.Write('e');
                bw.Write(' ');
                bw.Write(cueChunkDataLength);

                bw.Write(waveMarkers.Count);
                for (int i = 0; i < waveMarkers.Count; i++)
                {
                    // Ids start at 1 and follow list order, and the labl chunks below use the same
                    // numbering.
                    bw.Write(i+1); // CuePointID starts from 1
                    bw.Write(waveMarkers[i].Position); // Position
                    // The fourth field holds the data chunk tag.
                    bw.Write('d'); // FCCChunk
                    bw.Write('a');
                    bw.Write('t');
                    bw.Write('a');
                    bw.Write((int)0); // ChunkStart
                    bw.Write((int)0); // BlockStart
                    bw.Write(waveMarkers[i].Position); // SampleOffset
                }

                // Write out list data
                if (listChunkDataLength > 0)
                {
                    bw.Write('L');
                    bw.Write('I');
                    bw.Write('S');
                    bw.Write('T');
                    bw.Write(listChunkDataLength);

                    bw.Write('a');
                    bw.Write('d');
                    bw.Write('t');
                    bw.Write('l');

                    // Save markers
                    for (int i = 0; i < waveMarkers.Count; i++)
                    {
                        int chunkLength = 4; // cuePointId
                        byte[] nameBytes = ASCIIEncoding.ASCII.GetBytes(waveMarkers[i].Name);
                        chunkLength += nameBytes.Length + 1; // + null termination byte

                        // "labl" sub chunk
                        bw.Write('l');
                        bw.Write('a');
                        bw.Write('b');
                        bw.Write('l');
                        bw.Write(chunkLength);
                        bw.Write(i + 1); // CuePointId
                        bw.Write(nameBytes);
                        bw.Write((byte)0);

                        // Make sure we have even byte boundary
                        if ((chunkLength % 2) == 1)
                            bw.Write((byte)0);
                    }
                }
            }

			// Make sure all data was written
			if(bw.BaseStream.Position != outData.Length)
				throw new Exception("Ups, wave encoder messed up");

			bw.Close();

            return outData;
		}
    }

	/// <summary>
	/// One predictor coefficient pair of the fmt chunk.
	/// </summary>
	internal class AdpcmCoef
	{
		public short coef1;
		public short coef2;
	}
}
