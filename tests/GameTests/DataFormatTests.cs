/*
 * Checks the text formats the loaders and the save file read: CSV row parsing, the checksummed
 * text wrapper and the compressed string codec, each through its own fresh instances.
 */
using System.Globalization;
using Xunit;

namespace GameTests
{
	/// <summary>
	/// The rules the loaders and the save file rest on.
	/// </summary>
	public class DataFormatTests
	{
		[Fact]
		public void CsvSkipsCommentAndEmptyLinesRenamesDuplicatesAndIndexesRows()
		{
			CSVDatabase csv = new CSVDatabase();
			// With the second argument true, repeated IDs become wood, wood1 and wood2; the
			// comment, blank and ",," lines add no row, so stone comes fourth and has index 3.
			csv.LoadFromData("ID,Qty\r\nwood,1\r\n// a comment\r\n\r\n,,\r\nwood,2\r\nwood,3\r\nstone,x\r\n", true);
			Assert.Equal(1, csv.GetRow("wood").GetInteger("Qty"));
			Assert.Equal(2, csv.GetRow("wood1").GetInteger("Qty"));
			Assert.Equal(3, csv.GetRow("wood2").GetInteger("Qty"));
			Assert.Equal(3, csv.GetRow("stone").GetInteger("index"));
			Assert.Equal(7, csv.GetRow("stone").GetInteger("Qty", 7));
			Assert.Null(csv.GetRow("// a comment"));

			// Reloading replaces the earlier rows, and without the flag the duplicate is not
			// renamed, so no wood1 exists.
			csv.LoadFromData("ID,Qty\nwood,1\nwood,2\n");
			Assert.Null(csv.GetRow("wood1"));

			// A decimal cell reads the same on a device whose locale writes a decimal comma.
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				csv.LoadFromData("ID,Rate\nwood,1.5\n");
				Assert.Equal(1.5f, csv.GetRow("wood").GetNumber("Rate"));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void Md5TextFileAcceptsItsOwnOutputAndRejectsAChangedPayload()
		{
			MD5TextFile file = new MD5TextFile();
			file.GenerateData("{\"a\":1}");
			string written = file.GetData();

			MD5TextFile read = new MD5TextFile();
			read.LoadDataFromBuffer(written);
			Assert.True(read.IsCheckSumValid());
			Assert.Equal("{\"a\":1}", read.GetData());

			// The written text is a JSON object with a payload field; editing only that field
			// leaves the stored checksum stale.
			Newtonsoft.Json.Linq.JObject changed = Newtonsoft.Json.Linq.JObject.Parse(written);
			changed["payload"] = "{\"a\":2}";
			MD5TextFile tampered = new MD5TextFile();
			tampered.LoadDataFromBuffer(changed.ToString());
			Assert.True(tampered.IsDataLoaded());
			Assert.False(tampered.IsCheckSumValid());
		}

		[Fact]
		public void CompressedStringRoundTrips()
		{
			// The 500 repeated characters make the text compressible enough to shrink.
			string text = "camp fire, store house, " + new string('w', 500);
			string encoded = Jet.CompressedString.Encode(text);
			Assert.True(encoded.Length < text.Length);
			Assert.Equal(text, Jet.CompressedString.Decode(encoded));
		}
	}
}
