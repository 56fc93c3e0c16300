/*
 * Formats the local time as ISO-style text ending in a colonless offset, such as +0530.
 */
using System;
using NetConnectors.Interfaces;

namespace NetConnectors.Helpers
{
	internal class TimeHelper : ITimeHelper
	{
		public string GetCurrentTimeString()
		{
			DateTimeOffset now = DateTimeOffset.Now;
			return now.ToString("yyyy-MM-dd'T'HH\\:mm\\:ss.fffzz") + now.Offset.ToString("mm");
		}
	}
}
