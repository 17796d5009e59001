using System;

namespace CYVIVEX.Licensing.Common
{
	/// <summary>
	/// Each name is the name of the hash algorithm that Hasher creates for it.
	/// </summary>
	internal enum EnumHashSize
	{
		SHA256
	}
}
