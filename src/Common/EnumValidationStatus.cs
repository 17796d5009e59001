/*
 * Validation status with one member, None, which a freshly read Surety reports.
 */
using System;

namespace CYVIVEX.Licensing.Common
{
	public enum EnumValidationStatus
	{
		None
	}
}
