using System;
using System.Collections.Generic;
using System.Management;

using CYVIVEX.Licensing.Common;

namespace CYVIVEX.Licensing.ClientSide
{
	internal abstract class IdentifierFinder
	{
		private List<InstallIdentifier> _identifiers;

		protected IdentifierFinder()
		{
			_identifiers = new List<InstallIdentifier>();
		}

		public List<InstallIdentifier> InstallIdentifiers
		{
			get { return _identifiers; }
		}

		public abstract void Find();

		/// <summary>
		/// Runs a WQL query and returns the value of every property of every object found, as
		/// strings; null values are skipped.
		/// </summary>
		protected List<string> GetWMIValues(string query)
		{
			List<string> values = new List<string>();

			ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
			foreach (ManagementBaseObject found in searcher.Get())
			{
				foreach (PropertyData property in found.Properties)
				{
					if (property.Value != null)
						values.Add(property.Value.ToString());
				}
			}

			return values;
		}
	}
}
