/*
 * Checks that IsValid holds only for the password that ApplyHash used and only while the surety is
 * unchanged; setting IsTrial to false afterwards must make it fail.
 */
using System;

using CYVIVEX.Licensing.Common;
using Xunit;

namespace CYVIVEX.Licensing.Tests
{
	public class SuretyHasherTests
	{
		[Fact]
		public void ApplyHashThenIsValidUntilAFieldChanges()
		{
			Surety surety = SuretyTests.NewSurety();
			SuretyHasher hasher = new SuretyHasher("secret");

			hasher.ApplyHash(surety);

			Assert.True(hasher.IsValid(surety));
			Assert.False(new SuretyHasher("other").IsValid(surety));
			surety.IsTrial = false;
			Assert.False(hasher.IsValid(surety));
		}
	}
}
