/*
 * Builds a compressed, scrambled binary voicepack image from package metadata and modifications,
 * and writes it to disk. The constructor writes the fields into a memory stream in a fixed order:
 * the GUID, UTF-16 strings and version, then each modification with its voices and sound segments.
 * A shared 16-slot table lets a repeated ASCII string become a one-byte back-reference, so the
 * order of writes is part of the format. The raw bytes are then Huffman-coded with the nested node
 * class and BitWriter, then XOR-scrambled. Save only adds a header and a length.
 */
using System;
using System.Xml.Serialization;
using System.Collections;
using System.Data;
using System.Text;
using System.IO;

namespace EditVoicepack
{
	public class BinaryPackageWriter
	{
		byte[] data;

		string packageCreatorID;
		string packageCreator;
		string packageName;
		uint version;
		string displayVersion;
		string copyright;

		/// <summary>
		/// Most recent ASCII strings, newest in slot 0. Every WriteAsciiString call of this
		/// instance shares it.
		/// </summary>
		string[] lastSavedStrings = new string[16];

		public BinaryPackageWriter(string packageCreatorID, 
			string packageCreator,
			string packageName,
			uint version,
			string displayVersion,
			string copyright,
			Modification[] modifications)
		{
			this.packageCreatorID = packageCreatorID;
			this.packageCreator = packageCreator;
			this.packageName = packageName;
			this.version = version;
			this.displayVersion = displayVersion;
			this.copyright = copyright;

			MemoryStream ms = new MemoryStream();
			BinaryWriter bw = new BinaryWriter(ms);

			WriteGuid(bw, packageCreatorID);
			WriteUnicodeString(bw, packageCreator);
			WriteUnicodeString(bw, packageName);
			bw.Write(version);
			WriteUnicodeString(bw, displayVersion);
			WriteUnicodeString(bw, copyright);
		
			bw.Write(modifications.Length);
			foreach (Modification modification in modifications)
			{
				WriteModification(bw, modification);
			}
			
			bw.BaseStream.Flush();
			// Position gives the bytes actually written. GetBuffer may return a larger array, so
			// only the first length bytes are copied.
			int length = (int)bw.BaseStream.Position;
			bw.Close();

			data = new byte[length];
			Array.Copy(ms.GetBuffer(), 0, data, 0, length);
			data = HuffmanCompress(data);
			data = ScrambleData(data);
		}

		private void WriteUnicodeString(BinaryWriter bw, string text)
		{
			byte[] byteText = System.Text.Encoding.Unicode.GetBytes(text);
			// The prefix is the UTF-16 byte count, not the character count: "Ab" writes 4 and then
			// four bytes. The cast keeps only the low 16 bits.
			bw.Write((UInt16)byteText.Length);
			bw.Write(byteText);
		}

		private void WriteGuid(BinaryWriter bw, string guid)
		{
			WriteGuid(bw, new System.Guid(guid));
		}

		private void WriteGuid(BinaryWriter bw, System.Guid guid)
		{
			bw.Write(guid.ToByteArray());
		}

		private void WriteModification(BinaryWriter bw, Modification m)
		{
			byte b = 1;

			if (m.IdentifierType == "AIRPORT")
				b = 3;
			bw.Write(b);

			WriteAsciiString(bw, m.Identifier);
			if (m.IdentifierType == "AIRPORT")
			{
				WriteAsciiString(bw, "AGENT_NAME " + m.IdentifierName);
				WriteAsciiString(bw, "AGENT_NAME " + m.Voices["0"].Phrase.ToUpper());
			}

			// The low nibble holds the variation, or 0x0F when variation is off, and the high
			// nibble holds the voice count. Variation 2 with three voices gives 0x32, and without
			// variation it gives 0x3F.
			byte v = 0x0f;
			if (m.UseVariation)
				v = (byte)m.Variation;

			v |= (byte)(m.Voices.Count << 4);

			bw.Write(v);

			foreach (Voice voice in m.Voices)
			{
				WriteVoice(bw, voice);
			}
		}

		private void WriteVoice(BinaryWriter bw, Voice v)
		{
			WriteAsciiString(bw, v.Phrase);
			bw.Write((byte)v.SoundSegments.Count);
			foreach (SoundSegment ss in v.SoundSegments)
			{
				WriteSoundSegment(bw, ss);
			}
		}

		private void WriteSoundSegment(BinaryWriter bw, SoundSegment ss)
		{
			WriteAsciiString(bw, ss.Identifier);
			// Each 20-bit sample position is written as its low byte and middle byte. A shared
			// last byte holds start bits 16–19 in its low nibble and end bits 16–19 in its high
			// nibble. Start 0x12345 and end 0x6789A give 45 23 9A 78 61.
			bw.Write((byte)(ss.StartSample & 0xff));
			bw.Write((byte)((ss.StartSample >> 8) & 0xff));
			bw.Write((byte)(ss.EndSample & 0xff));
			bw.Write((byte)((ss.EndSample >> 8) & 0xff));
			byte b = (byte)((ss.StartSample >> 16) & 0xf);
			b |= (byte)((ss.EndSample >> 12) & 0xf0);
			bw.Write(b);
		}

		private void WriteAsciiString(BinaryWriter bw, string text)
		{
			// A hit writes 0x80 plus the slot and leaves the table unchanged. After "ABC" then
			// "DEF", another "ABC" is found in slot 1 and becomes 0x81. A miss shifts every slot
			// down and stores the full text in slot 0.
			for (int i = 0; i < lastSavedStrings.Length; i++)
			{
				if (lastSavedStrings[i] != null && lastSavedStrings[i] == text)
				{
					bw.Write((byte)(0x80 | i));
					return;
				}
			}

			for (int i = lastSavedStrings.Length - 1; i > 0; i--)
				lastSavedStrings[i] = lastSavedStrings[i - 1];
			lastSavedStrings[0] = text;

			string tmpPrefix = text;
			if (tmpPrefix.IndexOf(' ') >= 0)
				tmpPrefix = tmpPrefix.Substring(0, tmpPrefix.IndexOf(' '));

			byte prefix = 0x00;
			switch (tmpPrefix)
			{
				case "AIRLINE":
					prefix = 0x02;
					break;
				case "AGENT_NAME":
					prefix = 0x03;
					break;
				case "AIRPORT":
					prefix = 0x04;
					break;
				case "ATC_NAME":
					prefix = 0x05;
					break;
				case "AC_MODEL":
					prefix = 0x06;
					break;
				default:
					break;
			}

			// A tagged string drops its keyword and the space. If the keyword is the whole string,
			// IndexOf returns -1 and Substring(0) keeps it. An untagged string over 127 characters
			// gets tag 1.
			if (prefix != 0x00)
				text = text.Substring(text.IndexOf(' ') + 1);
			if ((prefix == 0x00) && (text.Length > 127))
				prefix = 0x01;

			byte[] b = System.Text.Encoding.ASCII.GetBytes(text);

			// The tagged form is 0xC0 plus the tag, a length byte, then the bytes. A plain length
			// is at most 127, so its high bit is clear and it cannot look like a 0x80
			// back-reference or a 0xC0 tag.
			if (prefix > 0)
			{
				if (b.Length > 255)
					throw new Exception("Unable to save ANSI strings longer than 255 characters");

				bw.Write((byte)(0xc0 | prefix));
				bw.Write((byte)b.Length);				
				bw.Write(b);
			}
			else
			{
				bw.Write((byte)b.Length);
				bw.Write(b);
			}
		}

		public void Save(string filename)
		{
			BinaryWriter bw = new BinaryWriter(new FileStream(filename, FileMode.Create, FileAccess.Write));

			bw.Write((byte)'E');
			bw.Write((byte)'V');
			bw.Write((byte)'p');
			bw.Write((byte)'B');
			bw.Write((byte)0x01);
			bw.Write(data.Length);
			bw.Write(data);

			bw.Close();
		}

		/// <summary>
		/// Five random bytes are prepended, then each byte is XORed with bits 8 and up of the key
		/// r. The output byte is fed back into r. The first byte is XORed with 217, since 55665
		/// &gt;&gt; 8 is 217, and the random lead bytes make the rest vary between saves.
		/// </summary>
		private static byte[] ScrambleData(byte[] data)
		{
			ulong c1 = 52845;
			ulong c2 = 22719;
			ulong r = 55665;

			byte[] out_data = new byte[data.Length + 5];
			Random rnd = new Random();
			byte[] rbytes = new byte[5];
			rnd.NextBytes(rbytes);
			rbytes.CopyTo(out_data, 0);
			Array.Copy(data, 0, out_data, 5, data.Length);

			for (int o = 0; o < out_data.Length; o++)
			{
				out_data[o] = (byte)(out_data[o] ^ (r >> 8));
				r = ((out_data[o] + r) * c1 + c2);
			}

			return out_data;
		}

		/// <summary>
		/// The output is a 4-byte little-endian input length, the tree in pre-order, then each
		/// byte's code, padded by Flush. Empty input gives only four zero bytes.
		/// </summary>
		private static byte[] HuffmanCompress(byte[] data)
		{
			if (data.Length == 0)
				return new byte[4];

			// Every byte value gets a leaf, even with count 0. The nodes array keeps the leaves
			// indexed by byte value, because merging rewrites dataBytes.
			ArrayList dataBytes = new ArrayList(256);
			for (int i = 0; i < 256; i++)
				dataBytes.Add(new HuffmanEncodingTreeNode((byte)i));

			HuffmanEncodingTreeNode[] nodes = (HuffmanEncodingTreeNode[])
				dataBytes.ToArray(typeof(HuffmanEncodingTreeNode));

			for (int i = 0; i < data.Length; i++)
				((HuffmanEncodingTreeNode)dataBytes[data[i]]).IncreaseCount();

			while (dataBytes.Count > 1)
			{
				int minCount = int.MaxValue;
				int minSecondCount = int.MaxValue;
				int minIndex = 0;
				int secondMinIndex = 0;

				for (int i = 0; i < dataBytes.Count; i++)
				{
					HuffmanEncodingTreeNode h = (HuffmanEncodingTreeNode)dataBytes[i];

					if (minCount > h.Count)
					{
						if (minSecondCount > minCount)
						{
							minSecondCount = h.Count;
							secondMinIndex = i;
						}
						else
						{
							minCount = h.Count;
							minIndex = i;
						}
					}
					else
						if (minSecondCount > h.Count)
					{
						minSecondCount = h.Count;
						secondMinIndex = i;
					}
				}

				HuffmanEncodingTreeNode newNode = new HuffmanEncodingTreeNode(
					(HuffmanEncodingTreeNode)dataBytes[minIndex],
					(HuffmanEncodingTreeNode)dataBytes[secondMinIndex]);

				dataBytes[minIndex] = newNode;
				dataBytes.RemoveAt(secondMinIndex);
			}

			MemoryStream ms = new MemoryStream();

			// Length
			ms.WriteByte((byte)( (data.Length      ) & 255));
			ms.WriteByte((byte)( (data.Length >>  8) & 255));
			ms.WriteByte((byte)( (data.Length >> 16) & 255));
			ms.WriteByte((byte)( (data.Length >> 24) & 255));

			BitWriter bw = new BitWriter(ms);

			((HuffmanEncodingTreeNode)dataBytes[0]).WriteEncoding(bw);

			foreach (byte b in data)
				bw.WriteBits(nodes[b].Bits);

			bw.Flush();

			int length = (int)ms.Position;
			ms.Close();

			byte[] outData = new byte[length];
			Array.Copy(ms.GetBuffer(), 0, outData, 0, length);

			return outData;
		}

		private class HuffmanEncodingTreeNode
		{
			private byte data;
			private int count;
			private HuffmanEncodingTreeNode left;
			private HuffmanEncodingTreeNode right;
			private string bits = "";

			public HuffmanEncodingTreeNode(byte data)
			{
				count = 0;
				this.data = data;
				left = null;
				right = null;
			}

			/// <summary>
			/// A join prepends 0 to every leaf code under left and 1 to every code under right.
			/// Later merges lie nearer the root, so codes read root to leaf: a leaf joined as left
			/// ("0") whose pair then joins as right ends as "10".
			/// </summary>
			public HuffmanEncodingTreeNode(HuffmanEncodingTreeNode left, HuffmanEncodingTreeNode right)
			{
				count = left.Count + right.Count;
				data = 0;
				this.left = left;
				this.right = right;
				left.InsertBit(false);
				right.InsertBit(true);
			}

			public byte Data
			{
				get { return data; }
			}

			public void IncreaseCount()
			{
				count++;
			}

			public int Count
			{
				get { return count; }
			}

			private void InsertBit(bool bit)
			{
				if (left == null)
				{
					bits = (bit ? "1" : "0") + bits;
				}
				else
				{
					left.InsertBit(bit);
					right.InsertBit(bit);
				}
			}

			public string Bits
			{
				get { return bits; }
			}

			/// <summary>
			/// Pre-order output: bit 1 for an inner node, followed by its left and then right
			/// subtree. Bit 0 marks a leaf, followed by its 8-bit value.
			/// </summary>
			public void WriteEncoding(BitWriter bw)
			{
				if (left != null)
				{
					bw.WriteBits("1");
					left.WriteEncoding(bw);
					right.WriteEncoding(bw);
				}
				else
				{
					bw.WriteBits("0");
					bw.WriteByte(data);
				}
			}
		}
	}
}
