/*
 * Holds one install's licensing record as an XML-serializable object: GUID, keyset, counts,
 * status, machine identifiers and two string-keyed property bags. CustomerName, TrialExpires and
 * IsTrial are typed views over SystemPropertyBag entries and are excluded from XML themselves, so
 * they travel inside that bag. SerializeSurety sets ValidationCode through TransferObjectHasher
 * and then writes UTF-8 XML. DeserializeSurety reads the XML back and throws
 * TransferObjectException unless the same password reproduces the code. SuretyHasher takes the
 * same hash-then-encrypt steps over a Surety, but appends attributes in document order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace CYVIVEX.Licensing.Common
{
	public class Surety : ISecureTransferObject
	{
		private Guid _installGuid;
		private string _validationCode;
		private string _keyset;
		private List<InstallIdentifier> _identifiers;
		private EnumValidationStatus _validationStatus;
		private int _installCount;
		private int _maxInstalls;
		private XmlDictionary<string, object> _propertyBag;
		private XmlDictionary<string, object> _systemPropertyBag;


		/// <summary>
		/// Every field gets a non-null default, so the bag getters that the typed properties call
		/// never meet null on a fresh instance.
		/// </summary>
		public Surety()
		{
			_identifiers = new List<InstallIdentifier>();
			this.InstallGuid = Guid.Empty;
			this.ValidationCode = string.Empty;
			this.Keyset = string.Empty;
			this.ValidationStatus = EnumValidationStatus.None;
			this.InstallCount = 0;
			this.MaxInstalls = 0;
			_propertyBag = new XmlDictionary<string,object>();
			_systemPropertyBag = new XmlDictionary<string,object>();
		}

		/// <summary>
		/// The list and both bags are new containers filled from the source, so adding or removing
		/// entries on the copy leaves the source's collections unchanged; the entries themselves
		/// are added as they are.
		/// </summary>
		public Surety(Surety sourceSurety)
		{
			this.InstallGuid = sourceSurety.InstallGuid;
			this.ValidationCode = sourceSurety.ValidationCode;
			_identifiers = new List<InstallIdentifier>();
			this.InstallIdentifiers.AddRange(sourceSurety.InstallIdentifiers);
			this.Keyset = sourceSurety.Keyset;
			this.ValidationStatus = sourceSurety.ValidationStatus;
			this.InstallCount = sourceSurety.InstallCount;
			this.MaxInstalls = sourceSurety.MaxInstalls;
			_propertyBag = new XmlDictionary<string,object>();
			foreach (KeyValuePair<string, object> kv in sourceSurety.PropertyBag)
				_propertyBag.Add(kv.Key, kv.Value);
			_systemPropertyBag = new XmlDictionary<string, object>();
			foreach (KeyValuePair<string, object> kv in sourceSurety.SystemPropertyBag)
				_systemPropertyBag.Add(kv.Key, kv.Value);
		}

		public string Keyset
		{
			get { return _keyset; }
			set { _keyset = value; }
		}

		public Guid InstallGuid
		{
			get { return _installGuid; }
			set { _installGuid = value; }
		}

		public string ValidationCode
		{
			get { return _validationCode; }
			set { _validationCode = value; }
		}

		/// <summary>
		/// There is no setter: XmlSerializer fills a get-only list property through its getter, so
		/// deserialized identifiers go into the list the constructor created.
		/// </summary>
		public List<InstallIdentifier> InstallIdentifiers
		{
			get { return _identifiers; }
		}

		public EnumValidationStatus ValidationStatus
		{
			get { return _validationStatus; }
			set { _validationStatus = value; }
		}

		public int InstallCount
		{
			get { return _installCount; }
			set { _installCount = value; }
		}

		/// <summary>
		/// Backed by the SystemPropertyBagKeys.CustomerName entry; a missing key reads as empty,
		/// and assigning null stores an empty string.
		/// </summary>
		[XmlIgnore()]
		public string CustomerName
		{
			get
			{
				if (!SystemPropertyBag.ContainsKey(SystemPropertyBagKeys.CustomerName))
					return string.Empty;

				string customerName = SystemPropertyBag[SystemPropertyBagKeys.CustomerName].ToString();

				return customerName;
			}
			set
			{
				string customerName = value;
				if (customerName == null)
					customerName = string.Empty;

				if (!SystemPropertyBag.ContainsKey(SystemPropertyBagKeys.CustomerName))
					SystemPropertyBag.Add(SystemPropertyBagKeys.CustomerName, customerName);
				else
					SystemPropertyBag[SystemPropertyBagKeys.CustomerName] = customerName;
			}
		}

		/// <summary>
		/// A missing entry reads as DateTime.MaxValue, which is later than any real date; otherwise
		/// Convert.ToDateTime converts whatever object the bag holds.
		/// </summary>
		[XmlIgnore()]
		public DateTime TrialExpires
		{
			get
			{
				if (!SystemPropertyBag.ContainsKey(SystemPropertyBagKeys.TrialExpires))
					return DateTime.MaxValue;

				System.DateTime trialEnds = Convert.ToDateTime(SystemPropertyBag[SystemPropertyBagKeys.TrialExpires]);

				return trialEnds;

			}
			set
			{
				if (!SystemPropertyBag.ContainsKey(SystemPropertyBagKeys.TrialExpires))
					SystemPropertyBag.Add(SystemPropertyBagKeys.TrialExpires, value);
				else
					SystemPropertyBag[SystemPropertyBagKeys.TrialExpires] = value;

			}
		}

		/// <summary>
		/// A missing entry reads as false; a present one goes through Convert.ToBoolean.
		/// </summary>
		[XmlIgnore()]
		public bool IsTrial
		{
			get
			{
				if (!SystemPropertyBag.ContainsKey(SystemPropertyBagKeys.IsTrial))
					return false;

				bool isTrial = Convert.ToBoolean(SystemPropertyBag[SystemPropertyBagKeys.IsTrial]);

				return isTrial;
			}
			set
			{
				if (!SystemPropertyBag.ContainsKey(SystemPropertyBagKeys.IsTrial))
					SystemPropertyBag.Add(SystemPropertyBagKeys.IsTrial, value);
				else
					SystemPropertyBag[SystemPropertyBagKeys.IsTrial] = value;
			}
		}

		public int MaxInstalls
		{
			get { return _maxInstalls; }
			set { _maxInstalls = value; }
		}

		/// <summary>
		/// The setter copies the given entries into the existing dictionary instead of replacing
		/// the field, so references to the bag taken earlier see the new contents.
		/// </summary>
		public XmlDictionary<string, object> PropertyBag
		{
			get { return _propertyBag; }
			set 
			{
				_propertyBag.Clear();
				foreach (KeyValuePair<string, object> kv in value)
					_propertyBag.Add(kv.Key, kv.Value);
			}
		}

		public XmlDictionary<string, object> SystemPropertyBag
		{
			get { return _systemPropertyBag; }
			set 
			{
				_systemPropertyBag.Clear();
				foreach (KeyValuePair<string, object> kv in value)
					_systemPropertyBag.Add(kv.Key, kv.Value);
			}
		}

		/// <summary>
		/// ApplyHash writes ValidationCode on the caller's object before serialization, so the XML
		/// carries a code computed over all other fields; serializing first would emit the old
		/// code.
		/// </summary>
		public static string SerializeSurety(Surety surety, string password)
		{
			TransferObjectHasher hasher = new TransferObjectHasher(password);
			hasher.ApplyHash(surety);

			byte[] results;

			using (MemoryStream ms = new MemoryStream())
			{
				using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))
				{
					XmlSerializer serializer = new XmlSerializer(surety.GetType());
					serializer.Serialize(sw, surety);
					// Flush pushes the writer's buffered text into the stream; calling ToArray
					// before it could return too few bytes.
					sw.Flush();
					results = ms.ToArray();
					sw.Close();
				}
				ms.Close();
			}
			

			return Encoding.UTF8.GetString(results);
		}

		/// <summary>
		/// XmlSerializer reports malformed input as InvalidOperationException, which is wrapped
		/// here; a parsed surety whose code doesn't match its fields under this password also
		/// throws, so any surety that is returned has passed IsValid.
		/// </summary>
		public static Surety DeserializeSurety(string suretyXml, string password)
		{
			Surety surety;

			using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(suretyXml)))
			{
				using (StreamReader sr = new StreamReader(ms))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(Surety));
					try
					{
						surety = serializer.Deserialize(sr) as Surety;
					}
					catch (InvalidOperationException ex)
					{
						throw new TransferObjectException("The Surety is not valid", ex);
					}
				}
				ms.Close();
			}

			TransferObjectHasher hasher = new TransferObjectHasher(password);

			if (!hasher.IsValid(surety))
			{
				throw new TransferObjectException("The Surety is not valid");
			}

			return surety;
		}
	}


	internal class SuretyHasher
	{
		private string _password;

		public SuretyHasher(string password)
		{
			_password = password;
		}

		/// <summary>
		/// Serializes the current state, flattens it, hashes it with SHA256 through Hasher, then
		/// encrypts the hash with the password and KeysetFactor.KeysetVector; ValidationCode keeps
		/// the encrypted text.
		/// </summary>
		public void ApplyHash(Surety surety)
		{
			string xml = this.GetSuretyXml(surety);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);

			XmlNode root = doc.DocumentElement;

			string uniqueString = GetUniqueString(root);
			Hasher hasher = new Hasher(EnumHashSize.SHA256);
			surety.ValidationCode = hasher.ComputeHashWithSalt(uniqueString);

			Crypter c = new Crypter(_password, KeysetFactor.KeysetVector);
			surety.ValidationCode = c.Encrypt(surety.ValidationCode);
		}

		/// <summary>
		/// Flattens the tree depth-first: element name, then each attribute's name and value, then
		/// child elements recursively and text nodes as they are. The ValidationCode element adds
		/// nothing, so the code can change without changing the string. Example: a Surety element
		/// with attribute a=1, a child Keyset with text k and a child ValidationCode with text x
		/// gives Suretya1Keysetk.
		/// </summary>
		private string GetUniqueString(XmlNode node)
		{
            StringBuilder builder = new StringBuilder();

			if (node.Name == "ValidationCode")
				return string.Empty;

			builder.Append(node.Name);

			if (node.Attributes != null)
			{
				foreach (XmlAttribute attr in node.Attributes)
				{
					builder.Append(attr.Name);
					builder.Append(attr.Value);
				}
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

		/// <summary>
		/// Recomputes the flattened string and compares it with the decrypted stored code; a
		/// CryptographicException from decryption counts as invalid instead of propagating.
		/// </summary>
		public bool IsValid(Surety surety)
		{
			string xml = this.GetSuretyXml(surety);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);

			XmlNode root = doc.DocumentElement;

			string uniqueString = GetUniqueString(root);
			Hasher hasher = new Hasher(EnumHashSize.SHA256);

			bool isValid;

			Crypter c = new Crypter(_password, KeysetFactor.KeysetVector);
			try
			{
				isValid = hasher.IsHashWithSaltMatch(uniqueString, c.Decrypt(surety.ValidationCode));
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				isValid = false;
			}

			return isValid;
			
		}

		private string GetSuretyXml(Surety surety)
		{
			StringBuilder output = new StringBuilder();

			using (StringWriter writer = new StringWriter(output))
			{
				XmlSerializer serializer = new XmlSerializer(surety.GetType());
				serializer.Serialize(writer, surety);
				writer.Flush();
			}

			return output.ToString();
		}

	}


	/// <summary>
	/// These strings are the bag keys inside serialized sureties; renaming one stops the typed
	/// properties from finding entries in existing data.
	/// </summary>
	internal class SystemPropertyBagKeys
	{
		public const string CustomerName = "CustomerName";
		public const string TrialExpires = "TrialExpires";
		public const string IsTrial = "IsTrial";
	}
}
