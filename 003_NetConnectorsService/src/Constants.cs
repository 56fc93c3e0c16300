using IPCommunicator;
using SharedModels.Helpers;

namespace NetConnectors
{
    /// <summary>
    /// Constants used in autofac container module.
    /// </summary>
	internal class Constants
    {
        /// <summary>
        /// Configuration file path
        /// </summary>
		public static string ConfigPath => ConfigHelper.GetPath();
    }
}
