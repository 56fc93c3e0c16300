using System;
using NetConnectors.Interfaces;

namespace NetConnectors.Helpers
{
	internal class TimeHelper : ITimeHelper
	{
		public string GetCurrentTimeString()
		{
			return DateTime.Now.ToString("yyyy-MM-dd'T'HH\\:mm\\:ss.fffzzz");
		}
	}
}
