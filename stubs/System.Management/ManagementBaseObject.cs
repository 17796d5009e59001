// Stand-in for WMI's ManagementBaseObject: one object that a query found.
using System;
using System.Collections.Generic;

namespace System.Management
{
	public class ManagementBaseObject
	{
		private List<PropertyData> _properties;

		internal ManagementBaseObject()
		{
			_properties = new List<PropertyData>();
		}

		public List<PropertyData> Properties
		{
			get { return _properties; }
		}
	}
}
