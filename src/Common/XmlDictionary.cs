/*
 * A Dictionary that implements IXmlSerializable and writes each entry as a Kvp element. At
 * construction, CommonConstructor inspects K and V once and picks a matched writer and reader.
 * Both convertible: key and value attributes. Convertible key with string value: a key attribute
 * plus element text. Convertible key with any other value: a key attribute plus a nested
 * XmlSerializer element. Otherwise: nested Key and Value elements. Each reader expects exactly the
 * layout its paired writer produces.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization;
using System.Globalization;

namespace CYVIVEX.Licensing.Common
{
	/// <summary>
	/// Dictionary which can be serialized into/from XML
	/// </summary>
	/// <typeparam name="K">Type of keys to store</typeparam>
	/// <typeparam name="V">Type of values to store</typeparam>
	[Serializable()]
	public class XmlDictionary<K, V> : Dictionary<K, V>, IXmlSerializable
	{
		#region IXmlSerializable Members

		private delegate void WriteKeyValuePairCallback(XmlWriter writer, KeyValuePair<K, V> kvp);
		private delegate KeyValuePair<K, V> ReadKeyValuePairCallback(XmlReader reader);

		/// <summary>
		/// Created only for layouts that pass keys or values through XmlSerializer; null otherwise.
		/// </summary>
		private XmlSerializer _keySerializer;
		private XmlSerializer _valueSerializer;
		private WriteKeyValuePairCallback _writeKVPCallback;
		private ReadKeyValuePairCallback _readKVPCallback;

		// we are doing some formatting of values and need to use a culture
		// different tech's machines had different cultures which base the floating
		// point characters causing a failure when deserializing

		private CultureInfo _cultureInfo;

		public XmlDictionary()
			: base()
		{
			CommonConstructor();
		}

		public XmlDictionary(IDictionary<K, V> dictionary)
			: base(dictionary)
		{
			CommonConstructor();
		}

		public XmlDictionary(IEqualityComparer<K> comparer)
			: base(comparer)
		{
			CommonConstructor();
		}

		public XmlDictionary(int capacity)
			: base(capacity)
		{
			CommonConstructor();
		}

		public XmlDictionary(IDictionary<K, V> dictionary, IEqualityComparer<K> comparer)
			: base(dictionary, comparer)
		{
			CommonConstructor();
		}

		public XmlDictionary(int capacity, IEqualityComparer<K> comparer)
			: base(capacity, comparer)
		{
			CommonConstructor();
		}

		/// <summary>
		/// Used by ISerializable-based deserialization; CommonConstructor still runs, so the XML
		/// callbacks are set.
		/// </summary>
		public XmlDictionary(SerializationInfo sinfo, StreamingContext scontent)
			: base(sinfo, scontent)
		{
			CommonConstructor();
		}

		/// <summary>
		/// Returning null follows the IXmlSerializable convention; ReadXml and WriteXml alone
		/// define the layout.
		/// </summary>
		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Entered on the wrapper element, and existing entries are cleared. A self-closing wrapper
		/// is consumed with one Read and leaves the dictionary empty. Otherwise Read steps to the
		/// first child, Kvp elements are consumed until a different name appears, and
		/// ReadEndElement closes the wrapper.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			this.Clear();

			if (reader.IsEmptyElement)
			{
				reader.Read();
				return;
			}

			reader.Read();

			while (reader.Name == "Kvp")
			{
				KeyValuePair<K, V> kvp;

				// A self-closing Kvp, as the attribute-only layout produces, has no end tag, so a
				// plain Read steps past it; a Kvp with content has its end tag consumed after the
				// callback reads the content.
				if (reader.IsEmptyElement)
				{
					kvp = _readKVPCallback(reader);
					reader.Read();
				}
				else
				{
					kvp = _readKVPCallback(reader);
					reader.ReadEndElement();
				}

				// Add throws ArgumentException if the XML repeats a key.
				this.Add(kvp.Key, kvp.Value);
			}
			
			reader.ReadEndElement();
		}

		/// <summary>
		/// The caller opens and closes the wrapper element; only Kvp children are written here.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			foreach (KeyValuePair<K, V> kvp in this)
			{
				writer.WriteStartElement("Kvp");

				_writeKVPCallback(writer, kvp);

				writer.WriteEndElement();
			}
		}

		private void CommonConstructor()
		{
			// Keys and values are written and parsed with the invariant culture, so a reader in
			// a different culture reads the same numbers and dates.
			_cultureInfo = CultureInfo.InvariantCulture;

			// Primitives, enums, DateTime and string implement IConvertible, so they count as
			// simple keys and use the attribute form.
			bool keyIsSimple = false;
			List<Type> interfaces = new List<Type>(typeof(K).GetInterfaces());
			if (interfaces.Contains(typeof(IConvertible)))
			{
				keyIsSimple = true;
			}
			if (typeof(K) == typeof(string))
			{
				keyIsSimple = true;
			}

			bool valueIsSimple = false;
			interfaces = new List<Type>(typeof(V).GetInterfaces());
			if (interfaces.Contains(typeof(IConvertible)))
			{
				valueIsSimple = true;
			}

			// string also implements IConvertible, so it is first marked simple and then moved to
			// its own text-content layout.
			bool valueIsString = false;
			if (typeof(V) == typeof(string))
			{
				valueIsSimple = false;
				valueIsString = true;
			}

			// Example: Surety's XmlDictionary<string, object> has a simple key, and object
			// implements no interfaces, so the third branch applies: a key attribute plus
			// XmlSerializer output for the value.
			if (keyIsSimple && valueIsSimple)
			{
				_writeKVPCallback = new WriteKeyValuePairCallback(this.WriteValueValue);
				_readKVPCallback = new ReadKeyValuePairCallback(this.ReadValueValue);						
			}
			else if (keyIsSimple && valueIsString)
			{
				_writeKVPCallback = new WriteKeyValuePairCallback(this.WriteValueString);
				_readKVPCallback = new ReadKeyValuePairCallback(this.ReadValueString);	
			}
			else if (keyIsSimple)
			{
				_writeKVPCallback = new WriteKeyValuePairCallback(this.WriteValueObject);
				_readKVPCallback = new ReadKeyValuePairCallback(this.ReadValueObject);
				_valueSerializer = new XmlSerializer(typeof(V));
			}
			else
			{
				_writeKVPCallback = new WriteKeyValuePairCallback(this.WriteObjectObject);
				_readKVPCallback = new ReadKeyValuePairCallback(this.ReadObjectObject);
				_keySerializer = new XmlSerializer(typeof(K));
				_valueSerializer = new XmlSerializer(typeof(V));
			}
						

		}

		/// <summary>
		/// Example: key 3 and value 1.5 become attributes key=3 and value=1.5, with a dot as the
		/// decimal separator in any culture.
		/// </summary>
		private void WriteValueValue(XmlWriter writer, KeyValuePair<K, V> kvp)
		{
			writer.WriteAttributeString("key", Convert.ToString(kvp.Key, _cultureInfo));
			writer.WriteAttributeString("value", Convert.ToString(kvp.Value, _cultureInfo));
		}

		/// <summary>
		/// Enums are parsed by name with Enum.Parse, matching what Convert.ToString wrote; other
		/// types convert from the attribute string through IConvertible.ToType with the invariant
		/// culture.
		/// </summary>
		private KeyValuePair<K, V> ReadValueValue(XmlReader reader)
		{
			K key;
			V value;

			string s = reader.GetAttribute("key");
			if (typeof(K).IsEnum)
			{
				key = (K)Enum.Parse(typeof(K), s);
			}
			else
			{
				key = (K)((IConvertible)s).ToType(typeof(K), _cultureInfo);
			}

			s = reader.GetAttribute("value");
			if (typeof(V).IsEnum)
			{
				value = (V)Enum.Parse(typeof(V), s);
			}
			else
			{
				value = (V)((IConvertible)s).ToType(typeof(V), _cultureInfo);
			}
					
			

			return new KeyValuePair<K, V>(key, value);
		}

		private void WriteValueString(XmlWriter writer, KeyValuePair<K, V> kvp)
		{
			writer.WriteAttributeString("key", Convert.ToString(kvp.Key, _cultureInfo));
			writer.WriteString(Convert.ToString(kvp.Value, _cultureInfo));
		}

		private KeyValuePair<K, V> ReadValueString(XmlReader reader)
		{
			K key;
			string s;

			s = reader.GetAttribute("key");
			if (typeof(K).IsEnum)
			{
				key = (K)Enum.Parse(typeof(K), s);
			}
			else
			{
				key = (K)((IConvertible)s).ToType(typeof(K), _cultureInfo);
			}

			// ReadString returns the element's text. The cast through object is needed because V
			// isn't known to be string at compile time, and CommonConstructor picks this path only
			// when it is.
			return new KeyValuePair<K, V>(key, (V)(object)reader.ReadString());
		}

		private void WriteValueObject(XmlWriter writer, KeyValuePair<K, V> kvp)
		{
			writer.WriteAttributeString("key", Convert.ToString(kvp.Key, _cultureInfo));
			_valueSerializer.Serialize(writer, kvp.Value);
		}

		private KeyValuePair<K, V> ReadValueObject(XmlReader reader)
		{
			K key;
			V obj;
			string s;

			s = reader.GetAttribute("key");
			if (typeof(K).IsEnum)
			{
				key = (K)Enum.Parse(typeof(K), s);
			}
			else
			{
				key = (K)((IConvertible)s).ToType(typeof(K), _cultureInfo);
			}

			// Read moves from the Kvp start tag onto the nested serialized element, which
			// Deserialize consumes, leaving the Kvp end tag for ReadXml.
			reader.Read();

			obj = (V)_valueSerializer.Deserialize(reader);

			return new KeyValuePair<K, V>(key, obj);
		}

		/// <summary>
		/// Mirrors WriteObjectObject: steps into Kvp, then unwraps Key and Value in the order they
		/// were written.
		/// </summary>
		private KeyValuePair<K, V> ReadObjectObject(XmlReader reader)
		{
			reader.Read();

			reader.ReadStartElement("Key");
			K key = (K)_keySerializer.Deserialize(reader);
			reader.ReadEndElement();

			reader.ReadStartElement("Value");
			V obj = (V)_valueSerializer.Deserialize(reader);
			reader.ReadEndElement();

			return new KeyValuePair<K, V>(key, obj);
		}

		private void WriteObjectObject(XmlWriter writer, KeyValuePair<K, V> kvp)
		{
			writer.WriteStartElement("Key");
			_keySerializer.Serialize(writer, kvp.Key);
			writer.WriteEndElement();

			writer.WriteStartElement("Value");
			_valueSerializer.Serialize(writer, kvp.Value);
			writer.WriteEndElement();
		}

		#endregion
	}
}
