/*
 * Describes one configuration entry: property name, type, value, name and a required flag.
 */
using System;

namespace MPlayer.Common
{
	public class ConfigItem
	{
		public string PropertyName { get; set; }
		public Type Type { get; set; }
		public object Value { get; set; }
		public string Name { get; set; }
		public bool IsRequired { get; set; }
	}
}
