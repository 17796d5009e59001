/*
 * Signs and checks any ISecureTransferObject. The object is XML-serialized and its element tree is
 * flattened into one string that omits the ValidationCode element. That string is hashed with
 * SHA256 through Hasher, and the hash is encrypted with the password through Crypter. ApplyHash
 * stores the result as ValidationCode; IsValid recomputes and compares it, so both ends need the
 * same password. Attributes are sorted before joining, so their order in the XML doesn't change
 * the string.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CYVIVEX.Licensing.Common
{
	internal class TransferObjectHasher
	{
		private string _password;

		public TransferObjectHasher(string password)
		{
			_password = password;
		}

		public void ApplyHash(ISecureTransferObject sto)
		{
			string xml = this.GetSecureTransferObjectXml(sto);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);

			XmlNode root = doc.DocumentElement;

			string uniqueString = GetUniqueString(root);
			Hasher hasher = new Hasher(EnumHashSize.SHA256);
			sto.ValidationCode = hasher.ComputeHashWithSalt(uniqueString);

			Crypter c = new Crypter(_password, KeysetFactor.KeysetVector);
			sto.ValidationCode = c.Encrypt(sto.ValidationCode);
		}

		private string GetUniqueString(XmlNode node)
		{
			StringBuilder builder = new StringBuilder();

			if (node.Name == "ValidationCode")
				return string.Empty;

			builder.Append(node.Name);

			if (node.Attributes != null && node.Attributes.Count > 0)
			{
				builder.Append(GetAttributteString(node.Attributes));
			}

			if (node.ChildNodes.Count > 0)
			{
				foreach (XmlNode child in node.ChildNodes)
				{
					if (child is XmlElement)
						builder.Append(GetUniqueString(child));
					if (child is XmlText)
						builder.Append(child.Value);
				}
			}


			return builder.ToString();
		}

		private string GetAttributteString(XmlAttributeCollection attrs)
		{
			StringBuilder output = new StringBuilder();

			SortedList<string, string> attrDict = new SortedList<string, string>();

			// we need to pull out the namespace tags and reapply them in a specific order

			string xsi = string.Empty;
			string xsd = string.Empty;

			foreach (XmlAttribute attr in attrs)
			{
				attrDict.Add(attr.Name, attr.Value);
			}

			foreach (KeyValuePair<string, string> entry in attrDict)
			{
				if (entry.Key == "xmlns:xsi")
				{
					xsi = "xmlns:xsi" + entry.Value;
					continue;
				}
				if (entry.Key == "xmlns:xsd")
				{
					xsd = "xmlns:xsd" + entry.Value;
					continue;
				}
				output.Append(entry.Key);
				output.Append(entry.Value);
			}

			// Inserting xsd at 0 and then xsi at 0 leaves xsi first.
			output.Insert(0, xsd);
			output.Insert(0, xsi);
			return output.ToString();
		}

		public bool IsValid(ISecureTransferObject sto)
		{
			string xml = this.GetSecureTransferObjectXml(sto);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);

			XmlNode root = doc.DocumentElement;

			string uniqueString = GetUniqueString(root);
			Hasher hasher = new Hasher(EnumHashSize.SHA256);

			bool isValid;

			Crypter c = new Crypter(_password, KeysetFactor.KeysetVector);
			try
			{
				// A decryption failure raised as CryptographicException makes the object invalid
				// rather than throwing.
				isValid = hasher.IsHashWithSaltMatch(uniqueString, c.Decrypt(sto.ValidationCode));
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				isValid = false;
			}

			return isValid;

		}

		/// <summary>
		/// The XML declaration written here isn't an element, so it never reaches the hashed
		/// string; only DocumentElement and its descendants count.
		/// </summary>
		private string GetSecureTransferObjectXml(ISecureTransferObject sto)
		{
			StringBuilder output = new StringBuilder(); 

			using (System.IO.TextWriter writer = new System.IO.StringWriter(output))
			{
				XmlSerializer serializer = new XmlSerializer(sto.GetType());
				serializer.Serialize(writer, sto);
				writer.Flush();
			}

			return output.ToString();
		}

	}
}
