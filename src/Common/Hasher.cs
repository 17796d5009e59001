using System;
using System.Security.Cryptography;
using System.Text;

namespace CYVIVEX.Licensing.Common
{
	/// <summary>
	/// Salted hashes kept as one Base64 string: the hash of the text and salt, then the salt.
	/// </summary>
	internal class Hasher
	{
		private const int SaltSize = 16;

		private EnumHashSize _hashSize;

		public Hasher(EnumHashSize hashSize)
		{
			_hashSize = hashSize;
		}

		public string ComputeHashWithSalt(string text)
		{
			return ComputeHashWithSalt(text, RandomNumberGenerator.GetBytes(SaltSize));
		}

		/// <summary>
		/// Returns false, not an exception, when hashWithSalt is not a string from ComputeHashWithSalt.
		/// </summary>
		public bool IsHashWithSaltMatch(string text, string hashWithSalt)
		{
			byte[] hashWithSaltBytes;
			try
			{
				hashWithSaltBytes = Convert.FromBase64String(hashWithSalt);
			}
			catch (FormatException)
			{
				return false;
			}

			if (hashWithSaltBytes.Length <= SaltSize)
				return false;

			byte[] salt = new byte[SaltSize];
			Array.Copy(hashWithSaltBytes, hashWithSaltBytes.Length - SaltSize, salt, 0, SaltSize);

			return ComputeHashWithSalt(text, salt) == hashWithSalt;
		}

		private string ComputeHashWithSalt(string text, byte[] salt)
		{
			byte[] textBytes = Encoding.UTF8.GetBytes(text);
			byte[] saltedText = new byte[textBytes.Length + salt.Length];
			textBytes.CopyTo(saltedText, 0);
			salt.CopyTo(saltedText, textBytes.Length);

			byte[] hash;
			using (HashAlgorithm algorithm = (HashAlgorithm)CryptoConfig.CreateFromName(_hashSize.ToString()))
			{
				hash = algorithm.ComputeHash(saltedText);
			}

			byte[] hashWithSalt = new byte[hash.Length + salt.Length];
			hash.CopyTo(hashWithSalt, 0);
			salt.CopyTo(hashWithSalt, hash.Length);

			return Convert.ToBase64String(hashWithSalt);
		}
	}
}
