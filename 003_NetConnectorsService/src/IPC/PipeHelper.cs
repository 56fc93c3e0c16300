using System;
using NetConnectors.IPC.Interfaces;

namespace NetConnectors.IPC
{
	/// <summary>
	/// Helper class for pipe communication
	/// </summary>
	internal class PipeHelper : IPipeHelper
	{
		/// <summary>
		/// Creates new unique named pipe name
		/// </summary>
		/// <returns>Unique named pipe name</returns>
		public string CreatePipeName()
		{
			// A new GUID on every call, in the default hyphenated form, so pipe names do not
			// collide.
			return Guid.NewGuid().ToString();
		}
	}
}
