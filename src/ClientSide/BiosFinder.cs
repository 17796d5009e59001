/*
 * Runs a WMI query for non-null BIOS version strings and replaces the inherited identifier list
 * with one "BIOSVersion" identifier per returned value.
 */
using System;
using System.Collections.Generic;
using System.Management;

using CYVIVEX.Licensing.Common;

namespace CYVIVEX.Licensing.ClientSide
{
	internal class BiosFinder : IdentifierFinder
	{
		private string _biosVersionQuery = "SELECT Version FROM Win32_BIOS WHERE Version IS NOT NULL";

		public BiosFinder()
		{
		}

		public override void Find()
		{
			List<string> results = GetWMIValues(_biosVersionQuery);

			// Cleared first, so each Find call replaces earlier results instead of appending to
			// them.
			InstallIdentifiers.Clear();

			InstallIdentifier iid;
			foreach (string identity in results)
			{
				iid = new InstallIdentifier("BIOSVersion", identity);
				InstallIdentifiers.Add(iid);
			}
		}
	}
}
