/*
 * Round-trips XmlDictionary through XmlSerializer in each layout the expected fragments show. A
 * simple key and value both become attributes. A string value becomes escaped text after a key
 * attribute, and an object value becomes a nested element. An object key is written as a Key
 * element. An empty dictionary, and numbers written under one culture and read under another, are
 * also covered.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

using CYVIVEX.Licensing.Common;
using Xunit;

namespace CYVIVEX.Licensing.Tests
{
	public class XmlDictionaryTests
	{
		/// <summary>
		/// Checks the written XML for the given fragment and then reads back that same text, so
		/// every case tests both writing and reading.
		/// </summary>
		private static T RoundTrip<T>(T dictionary, string expectedXml)
		{
			XmlSerializer serializer = new XmlSerializer(typeof(T));
			StringWriter writer = new StringWriter();
			serializer.Serialize(writer, dictionary);
			Assert.Contains(expectedXml, writer.ToString());
			return (T)serializer.Deserialize(new StringReader(writer.ToString()));
		}

		[Fact]
		public void RoundTripsInItsFourLayouts()
		{
			XmlDictionary<int, EnumValidationStatus> simple = new XmlDictionary<int, EnumValidationStatus>();
			simple.Add(7, EnumValidationStatus.None);
			simple.Add(8, EnumValidationStatus.None);
			simple = RoundTrip(simple, "<Kvp key=\"7\" value=\"None\" />");
			Assert.Equal(2, simple.Count);
			Assert.Equal(EnumValidationStatus.None, simple[8]);

			XmlDictionary<EnumValidationStatus, string> text = new XmlDictionary<EnumValidationStatus, string>();
			text.Add(EnumValidationStatus.None, "a < b");
			// The less-than sign is written as &lt; and must come back as a plain character.
			text = RoundTrip(text, "<Kvp key=\"None\">a &lt; b</Kvp>");
			Assert.Equal("a < b", text[EnumValidationStatus.None]);

			XmlDictionary<string, InstallIdentifier> nested = new XmlDictionary<string, InstallIdentifier>();
			nested.Add("bios", new InstallIdentifier("BIOSVersion", "1.2"));
			nested.Add("empty", new InstallIdentifier());
			nested = RoundTrip(nested, "<Kvp key=\"bios\">");
			Assert.Equal("1.2", nested["bios"].Value);
			// An identifier with no fields set must come back with Name still null.
			Assert.Null(nested["empty"].Name);

			XmlDictionary<InstallIdentifier, int> objectKey = new XmlDictionary<InstallIdentifier, int>();
			objectKey.Add(new InstallIdentifier("BIOSVersion", "1.2"), 3);
			objectKey.Add(new InstallIdentifier("Disk", "9"), 4);
			objectKey = RoundTrip(objectKey, "<Key>");
			Assert.Equal(2, objectKey.Count);
			// InstallIdentifier does not override equality, so the keys read back are new objects;
			// each entry is found through Keys, not through the objects added above.
			foreach (InstallIdentifier key in objectKey.Keys)
			{
				Assert.Equal(key.Name == "Disk" ? 4 : 3, objectKey[key]);
			}

			// An empty dictionary is expected to come back with no entries.
			Assert.Empty(RoundTrip(new XmlDictionary<string, string>(), "/>"));
		}

		[Fact]
		public void ReadsNumbersWrittenInAnotherCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(XmlDictionary<decimal, decimal>));
				XmlDictionary<decimal, decimal> numbers = new XmlDictionary<decimal, decimal>();
				numbers.Add(1.5m, 2.25m);
				StringWriter writer = new StringWriter();
				// German culture writes the decimal separator as a comma. Reading under US culture
				// then succeeds only if the dictionary writes and parses numbers without depending
				// on the current culture.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				serializer.Serialize(writer, numbers);
				CultureInfo.CurrentCulture = new CultureInfo("en-US");
				numbers = (XmlDictionary<decimal, decimal>)serializer.Deserialize(new StringReader(writer.ToString()));
				Assert.Equal(2.25m, numbers[1.5m]);
			}
			finally
			{
				// Restores the culture so that other tests running on this thread are not
				// affected.
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
