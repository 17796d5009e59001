/*
 * Tests Surety's encrypted XML round trip, its refusal of altered or wrongly keyed input, and its
 * copy constructor. NewSurety fills every field with awkward values: strings holding ampersands,
 * angle brackets, quotes and non-ASCII letters, and a property bag that mixes string, int and
 * double. This way both escaping and the value types are checked. The hasher and serializer tests
 * reuse it.
 */
using System;
using System.Collections.Generic;

using CYVIVEX.Licensing.Common;
using Xunit;

namespace CYVIVEX.Licensing.Tests
{
	public class SuretyTests
	{
		private const string Password = "pass & word";

		internal static Surety NewSurety()
		{
			Surety surety = new Surety();
			surety.InstallGuid = Guid.NewGuid();
			surety.Keyset = "key<set>";
			surety.InstallIdentifiers.Add(new InstallIdentifier("BIOSVersion", "Ü \"1.0\" & 'b'"));
			surety.InstallCount = 2;
			surety.MaxInstalls = 5;
			surety.CustomerName = "Smith & <Söhne> \"GmbH\"";
			surety.IsTrial = true;
			surety.TrialExpires = new DateTime(2027, 1, 12, 10, 30, 0);
			surety.PropertyBag.Add("Edition", "Pro & more");
			surety.PropertyBag.Add("Seats", 12);
			surety.PropertyBag.Add("Ratio", 0.5);
			return surety;
		}

		[Fact]
		public void SerializeThenDeserializeGivesEveryFieldBack()
		{
			Surety surety = NewSurety();

			string xml = Surety.SerializeSurety(surety, Password);
			Surety read = Surety.DeserializeSurety(xml, Password);

			Assert.Contains("<ValidationCode>", xml);
			Assert.NotEqual(string.Empty, read.ValidationCode);
			// Serializing is expected to set the validation code on the source, and reading must
			// keep the same code.
			Assert.Equal(surety.ValidationCode, read.ValidationCode);
			Assert.Equal(surety.InstallGuid, read.InstallGuid);
			Assert.Equal("key<set>", read.Keyset);
			Assert.Equal(EnumValidationStatus.None, read.ValidationStatus);
			Assert.Equal(2, read.InstallCount);
			Assert.Equal(5, read.MaxInstalls);
			InstallIdentifier identifier = Assert.Single(read.InstallIdentifiers);
			Assert.Equal("BIOSVersion", identifier.Name);
			Assert.Equal("Ü \"1.0\" & 'b'", identifier.Value);
			Assert.Equal("Smith & <Söhne> \"GmbH\"", read.CustomerName);
			Assert.True(read.IsTrial);
			Assert.Equal(new DateTime(2027, 1, 12, 10, 30, 0), read.TrialExpires);
			Assert.Equal("Pro & more", read.PropertyBag["Edition"]);
			// Assert.Equal compares the boxed values here, so Seats must come back as an int and
			// Ratio as a double, not as strings.
			Assert.Equal(12, read.PropertyBag["Seats"]);
			Assert.Equal(0.5, read.PropertyBag["Ratio"]);
		}

		[Fact]
		public void DeserializeRefusesWithTransferObjectExceptionOnly()
		{
			string xml = Surety.SerializeSurety(NewSurety(), Password);
			int start = xml.IndexOf("<ValidationCode>") + "<ValidationCode>".Length;
			int end = xml.IndexOf("</ValidationCode>");
			string validationCode = xml.Substring(start, end - start);
			// Picks a letter that differs from the one at index 5, so the code changes in exactly
			// one character; for example 'A' becomes 'B'.
			char changed = validationCode[5] == 'A' ? 'B' : 'A';

			List<string> altered = new List<string>();
			altered.Add(xml.Replace("<MaxInstalls>5</MaxInstalls>", "<MaxInstalls>6</MaxInstalls>"));
			// The name is matched in its escaped form, as it appears in the XML.
			altered.Add(xml.Replace("Smith &amp;", "Smyth &amp;"));
			altered.Add(xml.Replace(validationCode, validationCode.Substring(0, 5) + changed + validationCode.Substring(6)));
			altered.Add(xml.Replace(validationCode, string.Empty));
			altered.Add(xml.Replace(validationCode, "not base64!"));
			// A truncated document and a non-numeric MaxInstalls must also come out as
			// TransferObjectException, not as a raw XML or format error.
			altered.Add(xml.Substring(0, xml.Length / 2));
			altered.Add("<Surety><MaxInstalls>many</MaxInstalls></Surety>");
			foreach (string text in altered)
			{
				// Makes sure each Replace really changed the text; otherwise the valid XML would
				// be read without error and Throws would fail.
				Assert.NotEqual(xml, text);
				Assert.Throws<TransferObjectException>(() => Surety.DeserializeSurety(text, Password));
			}

			// A wrong password now and then decrypts to text with valid padding: it must still be refused.
			for (int i = 0; i < 600; i++)
			{
				Assert.Throws<TransferObjectException>(() => Surety.DeserializeSurety(xml, Password + i));
			}
			// An empty password must be refused the same way as a wrong one.
			Assert.Throws<TransferObjectException>(() => Surety.DeserializeSurety(xml, string.Empty));
		}

		[Fact]
		public void CopyHasNewContainersButSharesIdentifiers()
		{
			Surety source = NewSurety();

			Surety copy = new Surety(source);
			// The copy gets its own bag and identifier list, so changing them leaves the source
			// alone.
			copy.PropertyBag.Add("Extra", 1);
			copy.InstallIdentifiers.Clear();
			copy.CustomerName = "Other";

			Assert.Equal(source.InstallGuid, copy.InstallGuid);
			Assert.Equal(source.MaxInstalls, copy.MaxInstalls);
			Assert.Equal(source.TrialExpires, copy.TrialExpires);
			Assert.False(source.PropertyBag.ContainsKey("Extra"));
			Assert.Single(source.InstallIdentifiers);
			Assert.Equal("Smith & <Söhne> \"GmbH\"", source.CustomerName);
			// Only the list is new: the identifier objects in it are the same instances as in the
			// source.
			Assert.Same(source.InstallIdentifiers[0], new Surety(source).InstallIdentifiers[0]);
		}
	}
}
