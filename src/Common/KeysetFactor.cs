using System;

namespace CYVIVEX.Licensing.Common
{
	internal class KeysetFactor
	{
		// The fixed initialisation vector of every Crypter: changing it makes all issued codes unreadable.
		public static readonly byte[] KeysetVector = new byte[] { 0x43, 0x59, 0x56, 0x49, 0x56, 0x45, 0x58, 0x2D, 0x4B, 0x65, 0x79, 0x73, 0x65, 0x74, 0x49, 0x56 };
	}
}
