/*
 * Starts an external runner executable located relative to the running assembly, with redirected
 * standard output and error. It re-raises each output line and the process exit as its own events.
 * Start has to run before any of these events can fire. Dispose detaches every subscriber and then
 * closes and disposes the process; the finalizer calls Dispose as a last resort and swallows any
 * error.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using NetConnectors.Helpers;
using NetConnectors.IPC.Interfaces;

namespace NetConnectors.IPC
{
    internal class ProcessProxy : IProcessProxy
    {
        /// <summary>
        /// Ensures Dispose does its work only once, whether called directly or from the finalizer.
        /// </summary>
        private bool _isDisposed;

        public event EventHandler OnClosed;
        public event EventHandler<string> OutputDataReceived;
        public event EventHandler<string> ErrorDataReceived;

        private Process _process;

        public ProcessProxy()
        {
        }

        ~ProcessProxy()
        {
            try
            {
                Dispose();
            }
            catch
            {
                //ignored
            }
        }

        /// <summary>
        /// e.Data is null once the stream closes, so subscribers receive a final null line.
        /// </summary>
        private void Process_ErrorReceived(object sender, DataReceivedEventArgs e)
        {
            ErrorDataReceived?.Invoke(this, e.Data);
        }

        private void Process_Exited(object sender, EventArgs e)
        {
            OnClosed?.Invoke(this, e);
        }

        private void Process_OutputReceived(object sender, DataReceivedEventArgs e)
        {
            OutputDataReceived?.Invoke(this, e.Data);
        }

        /// <summary>
        /// runnerLocation is relative to the assembly's folder. Leading backslashes are stripped
        /// because Path.Combine returns a rooted second path unchanged; for example, \tools\run.exe
        /// becomes tools\run.exe under the assembly folder.
        /// </summary>
        public void Start(string args, string runnerLocation)
        {
            var location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (string.IsNullOrEmpty(runnerLocation))
            {
                throw new ArgumentNullException("Runner location shoud be set");
            }

            while (runnerLocation.StartsWith("\\"))
            {
                runnerLocation = runnerLocation.Remove(0, 1);
            }

            var runnerPath = Path.Combine(location, runnerLocation);

            if (!File.Exists(runnerPath))
            {
                throw new FileNotFoundException("Could not find runner by path: " + runnerPath);
            }

            var psInfo = new ProcessStartInfo(runnerPath)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            };

            // EnableRaisingEvents must be set for Exited to be raised.
            this._process = new Process
            {
                StartInfo = psInfo,
                EnableRaisingEvents = true
            };

            _process.Exited += Process_Exited;
            _process.ErrorDataReceived += Process_ErrorReceived;
            _process.OutputDataReceived += Process_OutputReceived;
            _process.StartInfo.Arguments = args;
            _process.Start();
            // Asynchronous line reading can only begin after Start, and it is what drives the two
            // data events.
            _process.BeginErrorReadLine();
            _process.BeginOutputReadLine();
        }

        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                // Each event's handlers are removed one by one and the field is then nulled, so
                // later process events find no subscriber.
                if (OnClosed != null)
                {
                    foreach (var handler in OnClosed.GetInvocationList())
                    {
                        OnClosed -= handler as EventHandler;
                    }

                    OnClosed = null;
                }

                if (OutputDataReceived != null)
                {
                    foreach (var handler in OutputDataReceived.GetInvocationList())
                    {
                        OutputDataReceived -= handler as EventHandler<string>;
                    }

                    OutputDataReceived = null;
                }

                if (ErrorDataReceived != null)
                {
                    foreach (var handler in ErrorDataReceived.GetInvocationList())
                    {
                        ErrorDataReceived -= handler as EventHandler<string>;
                    }

                    ErrorDataReceived = null;
                }
                
                // Close releases the process resources but does not end a runner that is still
                // running.
                _process?.Close();
                _process?.Dispose();
            }
           
        }
    }
}
