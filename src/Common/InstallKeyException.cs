/*
 * Exception with a message and an optional inner cause, each constructor passing straight to
 * Exception.
 */
using System;

namespace CYVIVEX.Licensing.Common
{
	public class InstallKeyException : Exception
	{
		public InstallKeyException()
			: base()
		{}

		public InstallKeyException(string message)
			: base(message)
		{}

		public InstallKeyException(string message, Exception innerException)
			: base(message, innerException)
		{}
	}
}
