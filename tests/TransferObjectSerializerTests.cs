/*
 * Checks that TransferObjectSerializer round-trips a Surety and that it refuses three inputs with
 * TransferObjectException: XML read under another password, XML whose InstallCount was edited, and
 * an unclosed document.
 */
using System;

using CYVIVEX.Licensing.Common;
using Xunit;

namespace CYVIVEX.Licensing.Tests
{
	public class TransferObjectSerializerTests
	{
		[Fact]
		public void SerializeThenDeserializeChecksTheHash()
		{
			TransferObjectSerializer<Surety> serializer = new TransferObjectSerializer<Surety>("secret");
			Surety surety = SuretyTests.NewSurety();

			string xml = serializer.Serialize(surety);
			Surety read = serializer.Deserialize(xml);

			Assert.Equal(surety.InstallGuid, read.InstallGuid);
			Assert.Equal(surety.CustomerName, read.CustomerName);
			Assert.Equal("Pro & more", read.PropertyBag["Edition"]);
			Assert.Throws<TransferObjectException>(() => new TransferObjectSerializer<Surety>("other").Deserialize(xml));
			// NewSurety sets InstallCount to 2, so this Replace really changes the text, to 3.
			Assert.Throws<TransferObjectException>(() => serializer.Deserialize(xml.Replace("<InstallCount>2", "<InstallCount>3")));
			Assert.Throws<TransferObjectException>(() => serializer.Deserialize("<Surety>"));
		}
	}
}
