/*
 * A name and value pair for one trait of an install, such as a BIOS version.
 */
using System;

namespace CYVIVEX.Licensing.Common
{
	public class InstallIdentifier
	{
		private string _name;
		private string _value;

		/// <summary>
		/// Leaves both properties null, as the dictionary tests expect after a round trip.
		/// </summary>
		public InstallIdentifier()
		{
		}

		public InstallIdentifier(string name, string value)
		{
			this.Name = name;
			this.Value = value;
		}

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

		public string Value
		{
			get { return _value; }
			set { _value = value; }
		}
	}
}
