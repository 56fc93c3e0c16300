/*
 * Converts any enum value to its underlying number as an int.
 */
using System;
namespace NetConnectors.Helpers
{
	internal static class EnumHelper
	{
		internal static int ToInt32(this Enum enumValue)
		{
			return Convert.ToInt32(enumValue);
		}
	}
}
