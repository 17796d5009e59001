using System;

namespace CYVIVEX.Licensing.Common
{
	/// <summary>
	/// An object sent as XML whose ValidationCode holds the encrypted salted hash of its other fields.
	/// </summary>
	public interface ISecureTransferObject
	{
		string ValidationCode
		{
			get;
			set;
		}
	}
}
