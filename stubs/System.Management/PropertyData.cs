// Stand-in for WMI's PropertyData: one property of a found object.
using System;

namespace System.Management
{
	public class PropertyData
	{
		private object _value;

		internal PropertyData(object value)
		{
			_value = value;
		}

		public object Value
		{
			get { return _value; }
		}
	}
}
