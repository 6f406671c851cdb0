using System;
using System.Xml.Serialization;
using System.IO;

namespace EditVoicepack
{
	/// <summary>
	/// BitWriter writes bit streams. 
	/// </summary>
	public class BitWriter
	{
		/// <summary>
		/// Bits fill each byte from the lowest bit upward; currentByte holds the pending bits,
		/// always fewer than 8.
		/// </summary>
		private Stream s;
		private byte currentBitIndex = 0;
		private byte currentByte = 0;

		/// <summary>
		/// Constructor. Creates a new BitWriter wrapper around a existing Stream.
		/// This stream should not be used by other operations since their could
		/// be conflicts since BitWriter keeps an internal buffer.
		/// </summary>
		/// <param name="parentStream">The parent stream.</param>
		public BitWriter(Stream parentStream)
		{
			s = parentStream;
			if (!s.CanWrite)
				throw new NotImplementedException("I do not support reading bit streams yet!");
		}

		/// <summary>
		/// Write a single bit to the underlying stream.
		/// To be fast I buffer a whole byte. When it has 8 bits it will be written to
		/// the underlying stream. When there are fewer bits a call to Flush()
		/// is needed to flush the unwritten bits to the underlying stream and adding
		/// extra padding bits.
		/// </summary>
		/// <param name="bit">The bit to write.</param>
		public void WriteBit(bool bit)
		{
			if (bit)
				currentByte |= (byte)(1 << currentBitIndex);

			currentBitIndex++;
			if (currentBitIndex == 8)
			{
				s.WriteByte(currentByte);
				currentByte = 0;
				currentBitIndex = 0;
			}
		}

		/// <summary>
		/// Write multiple bits to the underlying streams.
		/// There can be spaces between the bits, which are skipped. The bits are
		/// written in the order from left to right.
		/// </summary>
		/// <param name="bits">Bits and spaces to write to the output stream</param>
		public void WriteBits(string bits)
		{
			// Any character other than '0', '1' or space throws, after the bits before it were
			// already written.
			foreach (char bit in bits)
			{
				if (bit == '0')
					WriteBit(false);
				else if (bit == '1')
					WriteBit(true);
				else if (bit != ' ')
					throw new ArgumentException("Bit strings should only contain '0' or '1'");
			}
		}

		/// <summary>
		/// Writes a whole byte to the underlying stream.
		/// When the current state is byte aligned the byte is written directly,
		/// otherwise it is written bit by bit, lowest bit first.
		/// </summary>
		/// <param name="bits">The byte to write.</param>
		public void WriteByte(byte bits)
		{
			// Both branches give the same layout. When unaligned, the byte is spread lowest bit
			// first across two output bytes.
			if (currentBitIndex == 0)
			{
				// We can write a whole byte very fast
				s.WriteByte(bits);
			}
			else
			{
				// We have to write every bit separatly
				for (int i = 0; i < 8; i++)
				{
					WriteBit((bits & 1) != 0);
					bits = (byte)(bits >> 1);
				}
			}
		}

		/// <summary>
		/// Flushes the buffer.
		/// WriteBit buffers bits so not full bytes can be written immediately.
		/// Flush causes the buffer to be written to the underlying stream, with
		/// padding bits added at the end to finish the byte.
		/// </summary>
		public void Flush()
		{
			// Pads with zero bits to a byte boundary; without Flush up to 7 trailing bits never
			// reach the stream.
			while (currentBitIndex != 0)
				WriteBit(false);
			s.Flush();
		}
	}
}
