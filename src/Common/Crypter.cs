using System;
using System.Security.Cryptography;
using System.Text;

namespace CYVIVEX.Licensing.Common
{
	/// <summary>
	/// AES with a key derived from the password and a fixed initialisation vector; cipher text is Base64.
	/// </summary>
	internal class Crypter
	{
		private byte[] _key;
		private byte[] _vector;

		public Crypter(string password, byte[] vector)
		{
			_key = SHA256.HashData(Encoding.UTF8.GetBytes(password));
			_vector = vector;
		}

		public string Encrypt(string text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = _key;
				return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), _vector));
			}
		}

		/// <summary>
		/// Throws CryptographicException for anything it cannot decrypt, text that is not Base64 included.
		/// </summary>
		public string Decrypt(string text)
		{
			byte[] cipherBytes;
			try
			{
				cipherBytes = Convert.FromBase64String(text);
			}
			catch (FormatException ex)
			{
				throw new CryptographicException("The text is not Base64", ex);
			}

			using (Aes aes = Aes.Create())
			{
				aes.Key = _key;
				return Encoding.UTF8.GetString(aes.DecryptCbc(cipherBytes, _vector));
			}
		}
	}
}
