/*
 * Checks that BiosFinder.Find drops the identifiers it held before and reads the BIOS version from
 * the folder named by DMI_ID_DIR.
 */
using System;
using System.IO;

using CYVIVEX.Licensing.ClientSide;
using CYVIVEX.Licensing.Common;
using Xunit;

namespace CYVIVEX.Licensing.Tests
{
	public class BiosFinderTests
	{
		[Fact]
		public void FindReplacesIdentifiersWithTheBiosVersion()
		{
			string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			// The trailing newline is expected to be removed, giving "X 1.07".
			File.WriteAllText(Path.Combine(folder, "bios_version"), "X 1.07\n");
			Environment.SetEnvironmentVariable("DMI_ID_DIR", folder);
			try
			{
				BiosFinder finder = new BiosFinder();
				finder.InstallIdentifiers.Add(new InstallIdentifier("BIOSVersion", "earlier"));

				finder.Find();
				InstallIdentifier identifier = Assert.Single(finder.InstallIdentifiers);
				Assert.Equal("BIOSVersion", identifier.Name);
				Assert.Equal("X 1.07", identifier.Value);

				File.Delete(Path.Combine(folder, "bios_version"));
				finder.Find();
				// With the file gone, Find is expected to leave no identifiers, not keep the
				// earlier one.
				Assert.Empty(finder.InstallIdentifiers);
			}
			finally
			{
				// Clearing the variable makes later lookups use the default DMI folder again.
				Environment.SetEnvironmentVariable("DMI_ID_DIR", null);
				Directory.Delete(folder, true);
			}
		}
	}
}
