using System;

namespace NetConnectors.Interfaces
{
    public interface ITimer : IDisposable
    {
        /// <summary>
        /// Handlers receive plain EventArgs, so no time value comes with a tick.
        /// </summary>
        event EventHandler Tick;

        /// <summary>
        /// Start tracking
        /// </summary>
        void Start();
        /// <summary>
        ///  Stop tracking
        /// </summary>
        void Stop();
    }
}
