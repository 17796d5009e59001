/*
 * Converts an ISecureTransferObject of type T to signed UTF-8 XML and back, using one password per
 * instance. Deserialize throws TransferObjectException for XML the serializer rejects or whose
 * ValidationCode doesn't verify.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.IO;

namespace CYVIVEX.Licensing.Common
{
	internal class TransferObjectSerializer<T> where T:ISecureTransferObject
	{
		private string _password;

		public TransferObjectSerializer(string password)
		{
			_password = password;
		}

		public string Serialize(T sto)
		{
			TransferObjectHasher hasher = new TransferObjectHasher(_password);
			// Sets ValidationCode on the object passed in, so the caller's instance is modified
			// before it is written.
			hasher.ApplyHash(sto);

			byte[] results;

			using (MemoryStream ms = new MemoryStream())
			{
				using (StreamWriter sw = new StreamWriter(ms, Encoding.UTF8))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(T));
					serializer.Serialize(sw, sto);
					// Flush moves buffered text into the stream before ToArray copies it.
					sw.Flush();
					results = ms.ToArray();
					sw.Close();
				}
				ms.Close();
			}

			return Encoding.UTF8.GetString(results);
		}

		public T Deserialize(string serializedXml)
		{
			T obj;

			using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(serializedXml)))
			{
				using (StreamReader sr = new StreamReader(ms))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(T));
					try
					{
						obj = (T)serializer.Deserialize(sr);
					}
					catch (InvalidOperationException ex)
					{
						throw new TransferObjectException("The Transfer Object is not valid", ex);
					}
				}
				ms.Close();
			}

			TransferObjectHasher hasher = new TransferObjectHasher(_password);

			// Verified only after parsing, so any object that is returned has passed IsValid with
			// this password.
			if (!hasher.IsValid(obj))
			{
				throw new TransferObjectException("The Transfer Object is not valid");
			}

			return obj;
		}

	}
}
