/*
 * Keeps the running connection contexts for one broker host, grouped in a case-insensitive
 * dictionary keyed by receive queue name, and reconciles them with each new set of connection
 * parameters. UpdateConnections, CheckConnection and Dispose all take the same lock, so a
 * reconcile, a health check and a teardown on one host do not overlap. A reconcile reuses existing
 * contexts by updating their config, builds and starts new ones through the context builder, and
 * disposes those that no parameter claimed. Errors from single contexts are logged through a log
 * provider resolved from a fresh lifetime scope, and the remaining work goes on.
 */
using Autofac;
using NetConnectors.Communication.Interfaces;
using NetConnectors.Helpers;
using NetConnectors.Interfaces;
using RabbitMQOperator.Entities;
using SharedModels.Enums;
using SharedModels.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetConnectors.Communication
{
    internal class RabbitMQHost : IRabbitMQHost, IDisposable
    {
        private IRabbitMQContextBuilder _rabbitMQContextBuilder;
        private IContainer _container;
        /// <summary>
        /// Maps a queue name to the contexts serving it; the ignore-case comparer makes "Orders"
        /// and "orders" share one entry. A list holds more than one context only when one parameter
        /// set names the same queue more than once.
        /// </summary>
        private Dictionary<string, List<IRabbitMQConnectionContext>> _dataWorkers = new Dictionary<string, List<IRabbitMQConnectionContext>>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Taken by the public methods; the private helpers assume the caller already holds it.
        /// </summary>
        private object _lock = new object();
        private bool _disposed;

        public RabbitMQHost(string hostName, IContainer container)
        {
            Host = hostName;
            // Whitespace-only names are rejected along with null and empty ones, and all are
            // reported as ArgumentNullException.
            if (string.IsNullOrWhiteSpace(Host))
            {
                throw new ArgumentNullException(nameof(hostName), $"Host name cannot be null or empty.");
            }
            _container = container ?? throw new ArgumentNullException(nameof(container), $"Container cannot be null.");
            // Resolved once and reused by every AddContext call until Dispose clears it.
            _rabbitMQContextBuilder = _container.Resolve<IRabbitMQContextBuilder>();
        }

        public string Host { get; private set; }

        public void CheckConnection()
        {
            lock (_lock)
            {
                // A short-lived scope supplies the log provider and is disposed when the check
                // ends.
                using (ILifetimeScope scope = _container.BeginLifetimeScope())
                {
                    ILogProvider logProvider = scope.Resolve<ILogProvider>();
                    foreach (List<IRabbitMQConnectionContext> contexts in _dataWorkers.Values)
                    {
                        // Iterate through the contexts and check the connection
                        foreach (var context in contexts)
                        {
                            // Each context is checked on its own: a failure is logged and the loop
                            // moves on, so one broken queue does not stop checks on the others.
                            try
                            {
                                context.CheckConnection();
                            }
                            catch (Exception ex)
                            {
                                string message = $"Error checking connection for worker: {ex.ToString()}";
                                logProvider.WriteLog(message, LogLevel.Error.ToInt32(), null, null, null);
                            }
                        }
                    }
                }
            }
        }

        public void UpdateConnections(RabbitMQConnectionParams[] rabbitMQConnectionParams)
        {
            lock (_lock)
            {
                UpdateWorkerConnections(rabbitMQConnectionParams);
            }
        }

        public void Dispose()
        {
            // The unlocked test skips the lock once disposed; the locked test stops a second
            // concurrent caller from disposing twice.
            if (_disposed) return;
            lock (_lock)
            {
                if (_disposed) return;
                if (_dataWorkers != null)
                {
                    // Dispose each context in the dataWorkers dictionary
                    foreach (List<IRabbitMQConnectionContext> contexts in _dataWorkers.Values)
                    {
                        // The try spans one list: if a context throws, the rest of that list is
                        // skipped and disposal continues with the next list.
                        try
                        {
                            foreach (var context in contexts)
                            {
                                context.Dispose();
                            }
                        }
                        catch (Exception ex)
                        {
                            // The logging is guarded too, so a failure resolving or writing the
                            // log cannot escape Dispose.
                            try
                            {
                                using (ILifetimeScope scope = _container.BeginLifetimeScope())
                                {
                                    ILogProvider logProvider = scope.Resolve<ILogProvider>();
                                    string message = $"Error disposing worker: {ex.ToString()}";
                                    logProvider.WriteLog(message, LogLevel.Error.ToInt32(), null, null, null);
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                    _dataWorkers.Clear();
                }
                // With _disposed set, later UpdateConnections calls return early instead of using
                // these released references.
                _rabbitMQContextBuilder = null;
                _dataWorkers = null;
                _container = null;
                _disposed = true;
            }
        }

        private void UpdateWorkerConnections(IEnumerable<RabbitMQConnectionParams> connectionParams)
        {
            if (_disposed)
            {
                return;
            }
            using (ILifetimeScope scope = _container.BeginLifetimeScope())
            {
                ILogProvider logProvider = scope.Resolve<ILogProvider>();
                // Create a dictionary to track existing connections
                var existingConnections = _dataWorkers.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.ToList(), StringComparer.CurrentCultureIgnoreCase);
                // The loop works on a copy in which each list is also copied. Matched contexts are
                // removed from the copy, so what is left afterwards is exactly what no parameter
                // claimed. Contexts added to _dataWorkers during the loop never appear in the
                // copy, so they are not disposed below.
                foreach (var config in connectionParams)
                {
                    // A failure for one parameter set is logged and the rest are still applied. A
                    // context already removed from the copy counts as kept even if UpdateConfig
                    // then throws.
                    try
                    {
                        string key = config.ReceiveQueueName;
                        if (existingConnections.TryGetValue(key, out var existingContextList))
                        {
                            // The first remaining context is reused. Removing it from the copy
                            // marks it as kept, so a repeated queue name takes the next context
                            // or, when none is left, gets a new one.
                            var existingWorker = existingContextList.FirstOrDefault();
                            if (existingWorker != null)
                            {
                                existingContextList.Remove(existingWorker);
                                existingWorker.UpdateConfig(config);
                            }
                            else
                            {
                                AddContext(config);
                            }
                        }
                        else
                        {
                            // No worker with that name, add it
                            AddContext(config);
                        }
                        // If existingConnections is empty, remove the key from the dictionary
                        if (existingConnections.TryGetValue(key, out existingContextList) && existingContextList.Count == 0)
                        {
                            // Dropping the emptied key sends a repeated queue name straight to
                            // AddContext and keeps the key out of the leftover pass.
                            existingConnections.Remove(key);
                        }
                    }
                    catch (Exception ex)
                    {
                        string message = $"Error processing connection parameters: {ex.ToString()}";
                        logProvider.WriteLog(message, LogLevel.Error.ToInt32(), null, null, null);
                    }
                }
                // At this point removes ALL not processed connections
                foreach (var leftover in existingConnections)
                {
                    // For example, with {q1:[A,B], q2:[C]} and parameters for q1 and q3, A is
                    // updated and D is built for q3. B and C are then disposed here, q2 is
                    // dropped, and the result is {q1:[A], q3:[D]}.
                    string key = leftover.Key;
                    if (_dataWorkers.TryGetValue(key, out var contextList))
                    {
                        foreach (var context in leftover.Value)
                        {
                            try
                            {
                                context.Dispose();
                            }
                            catch (Exception ex)
                            {
                                string message = $"Error disposing worker for key {key}: {ex.ToString()}";
                                logProvider.WriteLog(message, LogLevel.Error.ToInt32(), null, null, null);
                            }
                            // The context is removed from the live list even when its Dispose
                            // threw.
                            contextList.Remove(context);
                        }
                        // A key is removed only when its list ends up empty; q1 in the example
                        // keeps A and stays.
                        if (contextList.Count == 0)
                        {
                            _dataWorkers.Remove(key);
                        }
                    }
                }
            }
        }

        private void AddContext(RabbitMQConnectionParams connectionConfig)
        {
            // If Build throws, nothing is registered. If Start throws, the context is already in
            // _dataWorkers, and the exception reaches the caller's per-parameter handler.
            IRabbitMQConnectionContext worker = _rabbitMQContextBuilder.Build(connectionConfig);
            if (_dataWorkers.TryGetValue(connectionConfig.ReceiveQueueName, out var workersList))
            {
                workersList.Add(worker);
            }
            else
            {
                // Create a new list for this worker name
                _dataWorkers.Add(connectionConfig.ReceiveQueueName, new List<IRabbitMQConnectionContext>() { worker });
            }
            // Start the worker's message processing
            worker.Start();
        }
    }
}
