/*
 * Exception thrown when serialized transfer-object XML can't be parsed or fails its ValidationCode
 * check.
 */
using System;

namespace CYVIVEX.Licensing.Common
{
	public class TransferObjectException : InstallKeyException
	{
		public TransferObjectException()
			: base()
		{}

		public TransferObjectException(string message)
			: base(message)
		{}

		public TransferObjectException(string message, Exception innerException)
			: base(message, innerException)
		{

		}
	}
}
