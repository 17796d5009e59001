// Stand-in for WMI's ManagementObjectSearcher: answers Win32_BIOS from Linux's DMI folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ManagementObjectSearcher
	{
		private string _queryString;

		public ManagementObjectSearcher(string queryString)
		{
			_queryString = queryString;
		}

		/// <summary>
		/// Each selected property of Win32_BIOS is read from the file bios_(property in lower case)
		/// in the DMI folder; the object is not found when any of them has no file.
		/// </summary>
		public List<ManagementBaseObject> Get()
		{
			List<ManagementBaseObject> found = new List<ManagementBaseObject>();

			Match query = Regex.Match(_queryString, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)", RegexOptions.IgnoreCase);
			if (!query.Success || !string.Equals(query.Groups[2].Value, "Win32_BIOS", StringComparison.OrdinalIgnoreCase))
				return found;

			string folder = Environment.GetEnvironmentVariable("DMI_ID_DIR");
			if (string.IsNullOrEmpty(folder))
				folder = "/sys/class/dmi/id";

			ManagementBaseObject bios = new ManagementBaseObject();
			foreach (string name in query.Groups[1].Value.Split(','))
			{
				string path = Path.Combine(folder, "bios_" + name.Trim().ToLowerInvariant());
				if (!File.Exists(path))
					return found;

				bios.Properties.Add(new PropertyData(File.ReadAllText(path).TrimEnd('\n')));
			}

			found.Add(bios);
			return found;
		}
	}
}
