/*
 * Tests the start of a saved binary package: a four-character ASCII magic, a format byte of 1, and
 * a 32-bit length at offset 5. The length counts every byte after that nine-byte header, so a file
 * of 209 bytes holds 200.
 */
using System;
using System.IO;
using Xunit;

namespace EditVoicepack.Tests
{
	public class PackageTests
	{
		[Fact]
		public void SaveWritesMagicFormatAndBodyLength()
		{
			Modification airport = ModificationTests.NewModification("AIRPORT EGLL", "Heathrow");
			Modification[] modifications = { ModificationTests.NewModification("AIRLINE FOO", "Foo"), airport };
			BinaryPackageWriter writer = new BinaryPackageWriter(Guid.NewGuid().ToString(), "Creator", "Pack", 3, "1.0.3", "(c) Creator", modifications);
			string path = Path.GetTempFileName();
			writer.Save(path);

			byte[] file = File.ReadAllBytes(path);
			Assert.Equal("EVpB", System.Text.Encoding.ASCII.GetString(file, 0, 4));
			Assert.Equal(1, file[4]);
			Assert.Equal(file.Length - 9, BitConverter.ToInt32(file, 5));
		}
	}
}
