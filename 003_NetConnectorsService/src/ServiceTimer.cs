using System;
using System.Timers;
using NetConnectors.Interfaces;

namespace NetConnectors
{
    /// <summary>
    /// Raises tick events from an internal timer
    /// </summary>
    internal class ServiceTimer : ITimer, IDisposable
    {
        private System.Timers.Timer _timer;

        /// <summary>
        /// Tick event - triggered each time user defined timespan passes
        /// after Start method is invoked, and until stopped,
        /// if the tick event exists for given object
        /// </summary>
        public event EventHandler Tick;

        /// <summary>
        /// Construtor including dispose method, as timer is absolutely required to stop
        /// and timer is destroyed only whenever object passes its rotation cycle
        /// </summary>
        /// <param name="seconds">Connection check interval.</param>
        public ServiceTimer(int seconds = 60)
        {
            // The interval is in milliseconds, so 60 seconds gives 60000. Zero or negative seconds
            // make the Timer constructor throw. AutoReset defaults to true, so ticks repeat.
            _timer = new System.Timers.Timer(TimeSpan.FromSeconds(seconds).TotalMilliseconds);
            _timer.Elapsed += Timer_Elapsed;
        }

        /// <summary>
        /// Constantly exchanges elapsed events
        /// </summary>
        /// <param name="sender">Timer</param>
        /// <param name="e">Timer's elapsed arguments</param>
        private void Timer_Elapsed(Object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on thread-pool threads, so a Tick handler slower than the interval can
            // overlap the next one.
            RaiseTick();
        }

        /// <summary>
        /// Sends tick information
        /// </summary>
        protected void RaiseTick()
        {
            // The ?. reads the delegate once, so an unsubscribe on another thread cannot cause a
            // null call here.
            Tick?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Disposes the timer
        /// </summary>
        public void Dispose()
        {
            // The null check allows Dispose to run more than once. After it runs, Start and Stop
            // throw because _timer is null.
            if (_timer != null)
            {
                // Unhooking first stops an already queued Elapsed callback from reaching
                // RaiseTick.
                _timer.Elapsed -= Timer_Elapsed;
                _timer.Dispose();
                _timer = null;
            }

            if (Tick != null)
            {
                // Removing every subscriber drops this object's references to them.
                foreach (object handler in Tick.GetInvocationList())
                {
                    Tick -= handler as EventHandler;
                }

                Tick = null;
            }
        }

        /// <summary>
        /// Starts the internal timer
        /// </summary>
        public void Start()
        {
            _timer.Start();
        }

        /// <summary>
        /// Stops the internal timer
        /// </summary>
        public void Stop()
        {
            _timer.Stop();
        }
    }
}
